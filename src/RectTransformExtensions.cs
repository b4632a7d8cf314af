/*
 * Gives any RectTransform a GetSize call returning its rect's size.
 */
using UnityEngine;

public static class RectTransformExtensions
{
    public static Vector2 GetSize(this RectTransform rt) => rt.rect.size;
}

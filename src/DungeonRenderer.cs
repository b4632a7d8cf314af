/*
 * Holds the renderer used for the dungeon walls.
 */
using UnityEngine;

public class DungeonRenderer : MonoBehaviour
{
  public Renderer wallRenderer;
}

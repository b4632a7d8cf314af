/*
 * Marks a point in the level with an anchor type that other code can read, clear and use as a
 * position. Generate makes a bare GameObject named after the type, and ClearAnchorType sets the
 * type back to None. In the editor it draws a short vertical line, blue for Patrol and white for
 * every other type.
 */
using Belvatia.Data.Singleton;
using UnityEngine;
using UnityEngine.AI;

public class DungeonAnchor : MonoBehaviour
{
    [SerializeField] AnchorType anchorType;
    /// <summary>
    /// Values are explicit and jump to 100 and 200, so any stored integers stay tied to these exact
    /// numbers.
    /// </summary>
    public enum AnchorType : System.Int32
    {
        None = 0,
        Patrol = 1,
        OutletAnchor = 3,

        TVOnSmallTansu = 100,
        DrawerTwist = 101,

        Shomei = 200
    }

    public static DungeonAnchor Generate(AnchorType anchorType)
    {
        // The new object sits at the world origin until it is moved.
        var go = new GameObject($"DungeonAnchor@{anchorType}");
        var anchor = go.AddComponent<DungeonAnchor>();
        anchor.anchorType = anchorType;
        return anchor;
    }

    public void ClearAnchorType()
    {
        anchorType = AnchorType.None;
    }

    public AnchorType GetAnchorType()
    {
        return anchorType;
    }

    private void OnDrawGizmos()
    {
        if (anchorType == AnchorType.Patrol)
            Gizmos.color = Color.blue;
        else
            Gizmos.color = Color.white;

        Gizmos.DrawLine(transform.position, transform.position + Vector3.up * 0.4f);
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }
}

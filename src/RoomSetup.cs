/*
 * Prepares one generated dungeon room. PreSetup gathers the enemy spawn anchors and the room's box
 * collider, and places weighted random anchors on wall sockets. SetupHidableEscapeeHolder filters
 * the hiding spots, and PostSetup collects patrol points and picks wall materials from roomInfo.
 * The queries depend on these steps: spawn and collider queries need PreSetup, and holder queries
 * need SetupHidableEscapeeHolder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvatia.Data.Singleton;
using Belvatia.Random;
using UnityEngine;

public class RoomSetup : MonoBehaviour
{
    /// <summary>
    /// One anchor type with its relative weight in a weighted draw.
    /// </summary>
    [System.Serializable]
    public class TypeAndWeight
    {
        public DungeonAnchor.AnchorType anchorType;
        public float weight = 1f;
    }

    /// <summary>
    /// A group of anchor draws: a count is taken from minNum and maxNum, and each anchor's type is
    /// picked by weight.
    /// </summary>
    [System.Serializable]
    public class AnchorNum
    {
        public List<TypeAndWeight> typeWeightList;
        public int minNum = 1;
        public int maxNum = 1;
    }

    /// <summary>
    /// The room's place in the dungeon tree; a mainPathDepth below zero means unset, and
    /// OnDrawGizmos then draws nothing.
    /// </summary>
    [System.Serializable]
    public class RoomInfo
    {
        public bool isMainPath = true;
        public bool isEndOfPath;
        public int mainPathDepth = -1;
        public int branchIndexOfRoom = -1;
        public int branchPathDepth = -1;
        public RoomSetup fromRoom;
        public List<RoomSetup> nextRooms;
    }

    public RoomType roomType;

    private List<HidableEscapeeHolder> hidableEscapeeHolders;
    private List<DungeonAnchor> generatedAnchors = new List<DungeonAnchor>();

    public List<AnchorNum> anchorNumList;
    public List<AnchorNum> anchorNumListUpper;

    public bool isStartRoom;
    public bool isGoalRoom;

    public RoomInfo roomInfo;

    private BoxCollider roomCollider;

    private List<EnemySpawnAnchor> enemySpawnAnchors;
    private List<PatrolPoint> patrolPoints;
    public IReadOnlyList<HidableEscapeeHolder> HidableEscapeeHolders => hidableEscapeeHolders;
    public IReadOnlyList<DungeonAnchor> GetGeneratedAnchors()
    {
        return generatedAnchors;
    }

    public IReadOnlyList<PatrolPoint> PatrolPoints => patrolPoints;

    /// <summary>
    /// Draws a red marker for main-path rooms and a cyan one for branch rooms, solid when the room
    /// ends a path, plus a line back to the room it came from.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (roomInfo == null)
        {
            return;
        }

        if (roomInfo.mainPathDepth < 0)
        {
            return;
        }

        Gizmos.color = roomInfo.isMainPath ? Color.red : Color.cyan;
        Gizmos.DrawLine(transform.position, GetGizmoPoint());

        float cubeSize = 0.5f;

        if (roomInfo.isEndOfPath)
        {
            Gizmos.DrawCube(GetGizmoPoint(), Vector3.one * cubeSize);
        }
        else
        {
            Gizmos.DrawWireCube(GetGizmoPoint(), Vector3.one * cubeSize);
        }

        if (roomInfo.fromRoom != null)
        {
            Gizmos.DrawLine(roomInfo.fromRoom.GetGizmoPoint(), GetGizmoPoint());
        }

    }

    protected Vector3 GetGizmoPoint()
    {
        return transform.position + Vector3.up * 0.5f;
    }

    /// <summary>
    /// Both anchor lists draw from the same stream, so swapping these two calls changes which
    /// anchors appear for a given seed.
    /// </summary>
    public void PreSetup(RandomStream rs)
    {
        enemySpawnAnchors = GetComponentsInChildren<EnemySpawnAnchor>().ToList();

        roomCollider = GetComponent<BoxCollider>();

        MakeDungeonAnchors(rs, anchorNumList);
        MakeDungeonAnchors(rs, anchorNumListUpper);
    }

    public void SetupHidableEscapeeHolder()
    {
        hidableEscapeeHolders = new List<HidableEscapeeHolder>();

        // Start and goal rooms keep no hiding spots; Destroy removes them at the end of the frame.
        if (isStartRoom || isGoalRoom)
        {
            foreach (var desk in GetComponentsInChildren<HidableEscapeeHolder>())
            {
                Destroy(desk.gameObject);
            }

            return;
        }

        foreach(var desk in GetComponentsInChildren<HidableEscapeeHolder>())
        {
            // Unreachable holders are destroyed, so only reachable holders can be queried.
            if (desk.IsReachable())
            {
                hidableEscapeeHolders.Add(desk);
            }
            else
            {
                Destroy(desk.gameObject);
            }
        }
    }

    /// <summary>
    /// Sockets are gathered afresh on each call, so removing one only stops its reuse within this
    /// list; a socket can receive one anchor from each of the two lists.
    /// </summary>
    private void MakeDungeonAnchors(RandomStream rs, List<AnchorNum> anchorNums)
    {
        var sockets = GetComponentsInChildren<OnWallAnchor>().ToList();

        foreach (var item in anchorNums)
        {
            var totalWeight = 0f;
            foreach (var tw in item.typeWeightList)
            {
                totalWeight += tw.weight;
            }

            var count = rs.Range(item.minNum, item.maxNum + 1);

            for (int i = 0; i < count; i++)
            {
                // Stops early once every socket is used, so fewer anchors than the drawn count can
                // appear.
                if (sockets.Count == 0)
                {
                    break;
                }

                // Cumulative-weight pick: with weights 1 and 3, the total is 4, and a draw of 2.5
                // passes the first entry (1) and lands on the second (4). A total of zero gives a
                // draw of 0, which matches the first entry.
                var randWeight = rs.NextFloat() * totalWeight;
                var currentWeight = 0f;

                foreach (var tw in item.typeWeightList)
                {
                    if (sockets.Count == 0)
                    {
                        break;
                    }

                    currentWeight += tw.weight;
                    if (randWeight <= currentWeight)
                    {
                        var selectedSocket = rs.Choice(sockets);
                        // Removing the chosen socket keeps two anchors from the same list off one
                        // socket.
                        sockets.Remove(selectedSocket);

                        var anchor = DungeonAnchor.Generate(tw.anchorType);
                        var anchorObj = anchor.gameObject;
                        anchorObj.transform.SetParent(selectedSocket.transform);
                        anchorObj.transform.localPosition = Vector3.zero;
                        anchorObj.transform.localRotation = Quaternion.identity;

                        generatedAnchors.Add(anchor);

                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Needs roomInfo and DungeonTreeAnalyzer's main-path list to be ready before it runs.
    /// </summary>
    public void PostSetup()
    {
        patrolPoints = GetComponentsInChildren<PatrolPoint>().ToList();

        int medianIndex = DungeonTreeAnalyzer.Instance.MainPathRooms.Count / 2;
        var walls = GetComponentsInChildren<DungeonRenderer>();

        foreach (var wall in walls)
        {
            wall.wallRenderer.material = roomInfo.isMainPath ?
                MaterialManager.Instance.matWallLatter :
                MaterialManager.Instance.matWallFormer;
        }
    }

    public bool IsWithinCollider(Vector3 position)
    {
        // Uses the world-space axis-aligned bounds, so for a rotated room the test covers a larger
        // box than the collider itself.
        return roomCollider.bounds.Contains(position);
    }

    public Vector3 GetEnemySpawnPosition()
    {
        // Falls back to the room's own position when there are no spawn anchors; the pick draws
        // from the shared random stream.
        if (enemySpawnAnchors.Count > 0)
        {
            return RandomStreamS.Instance.rs.Choice(enemySpawnAnchors).GetPosition();
        }

        return transform.position;
    }

    public bool HasAnyAnchor(DungeonAnchor.AnchorType anchorType)
    {
        foreach (var a in generatedAnchors)
        {
            if (a.GetAnchorType() == anchorType)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasAnyHidableEscapeeHolder()
    {
        return hidableEscapeeHolders.Count > 0;
    }

    /// <summary>
    /// True when at least one kept holder has no escapee; false for an empty list.
    /// </summary>
    public bool HasAnyEmptyHidableEscapeeHolder()
    {
        foreach (var desk in hidableEscapeeHolders)
        {
            if (!desk.HasEscapee)
            {
                return true;
            }
        }

        return false;
    }

    public bool HasAnyFilledHidableEscapeeHolder()
    {
        return hidableEscapeeHolders.Any(holder => holder.HasEscapee);
    }
}

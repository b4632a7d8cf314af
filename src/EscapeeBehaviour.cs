/*
 * Runs an escapee's two-state machine: it starts in Evacuate, runs to a hiding holder chosen away
 * from its current room, and switches to Idling on arrival or when no destination exists. While
 * idling, seeing the player, hearing nearby footsteps or hearing another escapee being nailed
 * sends it back to Evacuate, which picks a new holder. Destinations favour other branches first,
 * then main-path rooms at decreasing depth distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvatia.Data.Optional;
using Belvatia.Data.Singleton;
using UnityEngine;

/// <summary>
/// 脱走者の挙動を支配するステートマシン
/// </summary>
public class EscapeeBehaviour : MonoBehaviour
{
    [SerializeField] private Escapee escapee;
    [SerializeField] private EscapeeAnimatorController animatorController;

    public float abandonDestinationThresholdTime = 2f;
    /// <summary>
    /// Straight-line hearing radii: walking steps count within 0.9, running steps within 1.8.
    /// </summary>
    public float detectableSoundDistanceForWalk = 0.9f;
    public float detectableSoundDistanceForRun = 1.8f;

    static float kYAxisPenalty = 10f;

    private Player player;
    private List<DungeonAnchor> patrolAnchors;
    private Status status;
    private float timeStatusWasChanged;
    /// <summary>
    /// Set in Start after the first SetStatus; CanBeCatched refuses for one second after it.
    /// </summary>
    private float timeGeneration;
    private float lastTimeDestinationChanged;

    /// <summary>
    /// ステータスを返す
    /// </summary>
    public Status GetStatus(){ return status; }

    /// <summary>
    /// Raised only when the status actually differs from the previous one.
    /// </summary>
    public event Action onStatusChanged;

    private void Start()
    {
        player = FindObjectOfType<Player>();
        patrolAnchors = FindObjectsOfType<DungeonAnchor>()
            .Where( x => x.GetAnchorType() == DungeonAnchor.AnchorType.Patrol )
            .ToList();

        escapee.ear.onHear.AddListener( OnHear );

        // Escapees flee from their spawn point at once; the default Idling status makes this a
        // real change, so the event fires.
        SetStatus( Status.Evacuate );
        timeGeneration = Time.time;
    }

    void OnHear(DetectableSound ds)
    {
        // Sounds are ignored while fleeing, so a new sound never redirects an escapee that is
        // already running.
        if( status == Status.Evacuate )
        {
            return;
        }

        // Plain 3D distance, with no extra weight on height.
        float dist = Vector3.Distance( transform.position, ds.transform.position );
        var soundType = ds.GetSoundType();

        if( soundType == DetectableSound.SoundType.PlayerStepWalk && dist < detectableSoundDistanceForWalk )
        {
            SetStatus( Status.Evacuate );
            return;
        }

        if( soundType == DetectableSound.SoundType.PlayerStepRun && dist < detectableSoundDistanceForRun )
        {
            SetStatus( Status.Evacuate );
            return;
        }

        //仲間が捕まった音
        if( soundType == DetectableSound.SoundType.NailingEscapee )
        {
            // No distance limit applies to this sound type.
            SetStatus( Status.Evacuate );
        }
    }

    void Update()
    {
        switch( status )
        {
            case Status.Idling: { DoIdling(); break; }
            case Status.Evacuate: { DoEvacuate(); break; }
        }
    }

    void DoIdling()
    {
        if( CanSeePlayer() == true )
        {
            SetStatus( Status.Evacuate );
        }
    }

    void DoEvacuate()
    {
        // The reach check below still runs in the same frame after a new destination is set.
        if( escapee.agentHelper.IsPathNotComplete() == true )
        {
            FindNextDestination();
        }

        if( escapee.agentHelper.Reached == true )
        {
            SetStatus( Status.Idling );
        }
    }

    bool CanSeePlayer()
    {
        if( player.IsHidden == true )
        {
            return false;
        }
        return escapee.sight.CanSee( player.playerController.GetHeadAnchor(), false );
    }

    void SetStatus( Status nextStatus )
    {
        Status prevStatus = status;
        status = nextStatus;
        timeStatusWasChanged = Time.time;

        if( nextStatus == Status.Idling )
        {
            escapee.agentHelper.Stop();
            animatorController.SetRunning( false );
        }
        else if( nextStatus == Status.Evacuate )
        {
            // On failure the nested call switches to Idling and fires the event; the outer call
            // then fires it again, and both listeners see Idling.
            if( FindNextDestination() == true )
            {
                animatorController.SetRunning( true );
            }
            else
            {
                //逃げ先が見つからない
                SetStatus( Status.Idling );
            }
        }

        if( prevStatus != nextStatus )
        {
            onStatusChanged?.Invoke();
        }
    }

    bool FindNextDestination()
    {
        // When the escapee's room cannot be resolved, the player's room is used as the reference.
        RoomSetup.RoomInfo roomInfo = escapee.currentRoom?.GetRoom()?.roomInfo;
        if( roomInfo == null )
        {
            roomInfo = player.currentRoom.GetRoom().roomInfo;
        }

        int hereDepth = roomInfo.mainPathDepth;
        int hereBranchIndex = roomInfo.branchIndexOfRoom;

        //今いる枝以外の枝の突端から探す
        foreach( DungeonTreeAnalyzer.Branch b in Belvatia.Random.RandomStreamS.Instance.rs.Shuffle(Singleton<DungeonTreeAnalyzer>.Instance.Branches) )
        {
            // Skips the branch the reference room belongs to, identified by its main-path depth
            // and branch index.
            if( b.MainDepth == hereDepth && b.BranchIndex == hereBranchIndex ) { continue; }

            // The first room in roomsReversed that yields a holder decides the destination.
            foreach( RoomSetup room in b.roomsReversed )
            {
                if( _FindNextDestinationInRoom( room ) == true )
                {
                    return true;
                }
            }
        }

        //メインパス上のなるべく離れた部屋から探す
        for( int minimumDiffOfDepth = 3; minimumDiffOfDepth >= 0; minimumDiffOfDepth-- )
        {
            // Tries rooms at least 3 depths away, then 2, 1 and 0, which accepts any main-path
            // room; from depth 5 the first pass accepts only depths 2 or less and 8 or more.
            if( _FindNextDestinationOnMainPath( hereDepth, minimumDiffOfDepth ) == true )
            {
                return true;
            }
        }

        return false;
    }

    bool _FindNextDestinationOnMainPath(int hereDepth, int minimumDiffOfDepth)
    {
        foreach( RoomSetup room in Belvatia.Random.RandomStreamS.Instance.rs.Shuffle(Singleton<DungeonTreeAnalyzer>.Instance.MainPathRooms) )
        {
            if( Mathf.Abs( room.roomInfo.mainPathDepth - hereDepth ) < minimumDiffOfDepth ) { continue; }

            if( _FindNextDestinationInRoom( room ) == true )
            {
                return true;
            }
        }
        return false;
    }

    bool _FindNextDestinationInRoom(RoomSetup room)
    {
        // Start and goal rooms are never used as hiding spots.
        if( room.isStartRoom == true ) { return false; }
        if( room.isGoalRoom == true ) { return false; }

        // Shuffling and returning on the first element picks one random holder; a room with no
        // holders yields false.
        foreach( HidableEscapeeHolder holder in Belvatia.Random.RandomStreamS.Instance.rs.Shuffle(room.HidableEscapeeHolders) )
        {
            SetDestination( holder.transform.position );
            return true;
        }
        return false;
    }

    void SetDestination(Vector3 pos)
    {
        escapee.agentHelper.SetDestination( pos );
        lastTimeDestinationChanged = Time.time;
    }

    float CalcDistanceConsideringYAxisPenalty(Vector3 a, Vector3 b)
    {
        float x = a.x - b.x;
        float y = a.y - b.y;
        float z = a.z - b.z;
        // Height counts tenfold: an offset of (0, 1, 0) gives 10, the same as a horizontal offset
        // of (3, 0, 1).
        return x*x + z*z + kYAxisPenalty * y*y;
    }

    /// <summary>
    /// 捕まえられる状態かどうか（生成直後ではなく、止まっている）
    /// </summary>
    public bool CanBeCatched()
    {
        // Not catchable during the first second after Start.
        if( Time.time - timeGeneration < 1f )
        {
            return false;
        }
        // Squared speed under 0.01 means moving slower than 0.1 units per second.
        return escapee.agentHelper.agent.velocity.sqrMagnitude < 0.01f;
    }

    /// <summary>
    /// 脱走者のステータス
    /// </summary>
    public enum Status
    {
        /// <summary>潜伏中</summary>
        Idling,
        /// <summary>逃走中</summary>
        Evacuate,
    }
}

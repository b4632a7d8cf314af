/*
 * Drives one enemy through patrol, search, wait, pre-approach, approach, killing and freeze
 * states. Update calls one Do method per status, and every transition goes through SetStatus,
 * which stamps the change time, sets agent speed, picks a patrol destination on entering Patrol,
 * and plays or stops voice lines. Heard sounds arrive through OnHearDetectableSound at any time
 * and are stored in optSearchPos, which the Patrol and Wait handlers act on in their next frame. A
 * patrol target is claimed by adding this transform as a master of a PatrolPoint, and points that
 * already have a master are passed over during most of the selection.
 */
using System.Linq;
using Belvatia.Data.Optional;
using Belvatia.Data.Singleton;
using UnityEngine;

/// <summary>
/// エネミーの行動を司るステートマシン
/// </summary>
public class EnemyBehaviorStatemachine : MonoBehaviour
{
    /// <summary>
    /// Supplies the navigation helper, ear, sight, voice and head transform that the state handlers
    /// read.
    /// </summary>
    [SerializeField] private Enemy enemy;
    /// <summary>
    /// Switched on when a kill succeeds and off in Freeze and Reset.
    /// </summary>
    [SerializeField] private EnemyKillingEffect killingEffect;

    /*__PUBLIC_VARIABLES__ パブリック変数 Публичные переменные*/
    public float speedWalk = 0.3f;
    /// <summary>
    /// Walk values apply on entering Patrol; run values apply on entering Search or Approach.
    /// NavMeshAgent angular speed is in degrees per second.
    /// </summary>
    public float angularSpeedWalk = 120f;
    public float speedRun = 2f;
    public float angularSpeedRun = 720f;
    /// <summary>
    /// Compared with a squared 3D head-to-head distance, so 0.09 means closer than 0.3 units.
    /// </summary>
    public float nearSqrDistForApproach = 0.09f;
    /// <summary>
    /// Compared with a squared distance on the XZ plane only, so 0.25 means within 0.5 units
    /// horizontally.
    /// </summary>
    public float nearSqrDistForKill = 0.25f;

    /*__PRIVATE_VARIABLES__ プライベート変数 закрытые переменные*/
    private Player player;
    /// <summary>
    /// Every PatrolPoint present at Start; used only as the last fallback, where a point is chosen
    /// even if it already has a master.
    /// </summary>
    private PatrolPoint[] patrolPoints;
    /// <summary>
    /// The claimed patrol point; while set, this transform has been added as one of its masters.
    /// </summary>
    private Optional<PatrolPoint> optPatrolPoint = Optional<PatrolPoint>.Empty();
    /// <summary>
    /// Position of the latest accepted sound; cleared when the search ends, when a chase is given
    /// up, and on Reset.
    /// </summary>
    private Optional<Vector3> optSearchPos = Optional<Vector3>.Empty();
    private Status status = Status.Patrol;
    /// <summary>
    /// Seconds to stay in Wait: 3 to 6 after patrol arrival or a lost chase, and 1 after a search
    /// ends.
    /// </summary>
    private float waitDuration = 1f;
    /// <summary>
    /// Starting at 0 means sounds are also ignored while Time.time is below 5.
    /// </summary>
    private float lastTimeReset = 0f;
    /// <summary>
    /// In Approach, once the player has not been seen for longer than this many seconds, the enemy
    /// returns to Wait.
    /// </summary>
    public float timeThresholdGiveUpApproach = 5f;

    /// <summary>
    /// Seconds the enemy stands still in PreApproach before it starts chasing.
    /// </summary>
    static float kPreApproachDuration = 1f;

    /// <summary>
    /// ステータスを返す
    /// </summary>
    public Status GetStatus(){ return status; }

    float lastTimeStatusWasChanged;
    float lastTimeDestinationChanged;
    /// <summary>
    /// Refreshed by every successful sight check and on entering PreApproach; DoApproach measures
    /// its give-up timer from it.
    /// </summary>
    float lastTimeSawPlayer;

    /// <summary>
    /// Raised at the end of every SetStatus call, even when the new status equals the old one.
    /// </summary>
    public event System.Action<Status> OnStatusChanged;

    void ResetSearchPos()
    {
        optSearchPos = Optional<Vector3>.Empty();
    }

    /*__UNITY_EVENT_METHODS__ イベント Метод для события*/
    void Start()
    {
        // Looked up once, so patrol points created later are not in the fallback array.
        player = FindObjectOfType<Player>();
        patrolPoints = FindObjectsOfType<PatrolPoint>();

        // Hearing is wired independently of the state, so a sound can be stored during any status.
        enemy.ear.onHear.AddListener(OnHearDetectableSound);

        // Entering Patrol picks and claims the first destination right away.
        SetStatus( Status.Patrol );
    }

    /// <summary> 
    /// 更新処理
    /// </summary>
    void Update()
    {
        // Killing has no case, so nothing runs per frame while killing until Freeze or Reset
        // changes the status.
        switch( status )
        {
            case Status.Patrol: { DoPatrol(); break; }
            case Status.Search: { DoSearch(); break; }
            case Status.PreApproach: { DoPreApproach(); break; }
            case Status.Approach: { DoApproach(); break; }
            case Status.Wait: { DoWait(); break; }
            case Status.Freeze: { DoFreeze(); break; }
        }
    }

    float CalcTimeFromStatusWasChanged()
    {
        return Time.time - lastTimeStatusWasChanged;
    }

    void RandomizeWaitDuration(float minDuration, float maxDuration)
    {
        // Maps a draw from the shared random stream onto the range; for min 3, max 6 and a draw of
        // 0.5 this gives 3 + 3 × 0.5 = 4.5 seconds.
        waitDuration = minDuration + (maxDuration - minDuration) * Belvatia.Random.RandomStreamS.Instance.rs.NextFloat();
    }

    void DoWait()
    {
        // There is no return here, so the hearing and sight checks below still run in the same
        // frame and can replace Patrol with Search or PreApproach.
        if( CalcTimeFromStatusWasChanged() > waitDuration )
        {
            SetStatus( Status.Patrol );
        }

        if( optSearchPos.HasValue == true )
        {
            SetStatus( Status.Search );
            return;
        }

        // pauseIfCanSee is passed through unchanged to the sight component.
        if( CheckCanSeePlayer( pauseIfCanSee:true ) == true )
        {
            SetStatus( Status.PreApproach );
            return;
        }
    }

    void DoFreeze()
    {
        //なにもしない
    }

    /// <summary>
    /// パトロールの時の処理
    /// </summary>
    void DoPatrol()
    {
        // Covers the first Patrol frame and any time the claim was cleared.
        if( optPatrolPoint.HasValue == false )
        {
            SetNextPatrolDestination();
        }

        // When the path to the point cannot be completed, another point is chosen and this frame
        // ends.
        if( enemy.agentHelper.IsPathNotComplete() == true )
        {
            SetNextPatrolDestination();
            return;
        }

        // Arrival is checked before hearing and sight, so on that frame the enemy goes to Wait,
        // and a pending sound is taken up from Wait on a later frame.
        if( enemy.agentHelper.Reached == true )
        {
            enemy.agentHelper.StopAndResetPath();
            RandomizeWaitDuration( 3f, 6f );
            SetStatus( Status.Wait );
            return;
        }

        if( optSearchPos.HasValue == true )
        {
            SetStatus( Status.Search );
            return;
        }

        if( CheckCanSeePlayer( pauseIfCanSee:true ) == true )
        {
            SetStatus( Status.PreApproach );
            return;
        }

        //近くに近づかれた。
        if( player.IsHidden == false )
        {
            // Proximity alone is enough here, even when the sight check above failed.
            if( IsNearEnoughToApproach() == true )
            {
                SetStatus( Status.PreApproach );
                return;
            }
        }
    }

    bool IsNearEnoughToApproach()
    {
        // A height gap over 1.5 between player and enemy roots always returns false; a gap of 2
        // fails even when the two are side by side.
        if( Mathf.Abs( player.playerController.transform.position.y - this.transform.position.y ) > 1.5f )
        {
            return false;
        }

        float distSqr = CalcSqrDistToPlayerHead();
        return distSqr < nearSqrDistForApproach;
    }

    bool IsNearEnoughToKill()
    {
        if( Mathf.Abs( player.playerController.transform.position.y - this.transform.position.y ) > 1.5f )
        {
            return false;
        }

        // Height is ignored beyond the 1.5 unit gate, so a head height mismatch does not prevent a
        // kill.
        float distSqr = CalcXZPlaneSqrDistance( enemy.headTransform.position, player.playerController.GetHeadAnchor().position );
        return distSqr < nearSqrDistForKill;
    }

    float CalcXZPlaneSqrDistance(Vector3 a, Vector3 b)
    {
        float x= a.x - b.x;
        float z = a.z - b.z;
        // For (1, 5, 2) and (0, 0, 0) this gives 1 + 4 = 5; y plays no part.
        return x*x + z*z;
    }

    float CalcSqrDistToPlayerHead()
    {
        // Full 3D squared distance, so head height differences count here, unlike the kill check.
        return Vector3.SqrMagnitude( enemy.headTransform.position - player.playerController.GetHeadAnchor().position );
    }

    void DoSearch()
    {
        // With no stored position the handler returns at once and the status stays Search.
        if( optSearchPos.IsEmpty == true )
        {
            return;
        }

        // Match runs the first lambda with the stored position; true means the status already
        // changed and the rest of this method is skipped.
        if( optSearchPos.Match(
            pos => 
            {
                // The destination is set again on every Search frame.
                enemy.agentHelper.SetDestination( pos );
                if( enemy.agentHelper.IsPathNotComplete() == true )
                {
                    // The unreachable sound position is dropped and a 1 second Wait follows, after
                    // which Wait returns to Patrol.
                    ResetSearchPos();
                    waitDuration = 1f;
                    SetStatus( Status.Wait );
                    return true;
                }

                if( enemy.agentHelper.Reached == true )
                {
                    enemy.agentHelper.StopAndResetPath();
                    ResetSearchPos();
                    waitDuration = 1f;
                    SetStatus( Status.Wait );
                    return true;
                }
                return false;
            },
            () => false ) == true )
            {
                return;
            }

        // Unlike Patrol and Wait, the sight check here uses the default pauseIfCanSee of false.
        if( CheckCanSeePlayer() == true )
        {
            SetStatus( Status.PreApproach );
            return;
        }

        //近くに近づかれた。
        if( player.IsHidden == false )
        {
            if( IsNearEnoughToApproach() == true )
            {
                SetStatus( Status.PreApproach );
                return;
            }
        }
    }

    bool CheckCanSeePlayer(bool pauseIfCanSee = false)
    {
        // A hidden player is never seen and does not refresh lastTimeSawPlayer.
        if( player.IsHidden == true )
        {
            return false;
        }

        bool canSee = enemy.sight.CanSee( player.playerController.GetHeadAnchor(), pauseIfCanSee );
        if( canSee == true )
        {
            lastTimeSawPlayer = Time.time;
        }
        return canSee;
    }

    void DoPreApproach()
    {
        // The agent was stopped on entry; once more than 1 second has passed the chase begins.
        if( CalcTimeFromStatusWasChanged() > kPreApproachDuration )
        {
            SetStatus( Status.Approach );
        }
    }

    void DoApproach()
    {
        // The chase target is the player's body position, while kill range is measured from the
        // head anchor.
        enemy.agentHelper.SetDestination( player.playerController.transform.position );

        if( IsNearEnoughToKill() == true )
        {
            // If player.TryKill refuses, the status stays Approach and the chase goes on.
            TryKillPlayer();
        }

        // Called for its side effect of refreshing lastTimeSawPlayer.
        CheckCanSeePlayer();

        //諦める
        if( Time.time - lastTimeSawPlayer > timeThresholdGiveUpApproach )
        {
            // With the default 5 seconds, a player last seen at 10.0 makes the enemy give up on
            // the first frame after 15.0; dropping the sound keeps Wait from jumping straight to
            // Search.
            ResetSearchPos();
            RandomizeWaitDuration( 3f, 6f );
            SetStatus( Status.Wait );
        }
    }

    void OnHearDetectableSound(DetectableSound ds)
    {
        // Each accepted sound overwrites the previous one, so only the latest position is
        // searched; the sound type is not checked.
        if( Time.time - lastTimeReset < 5f )
        {
            return;
        }
        optSearchPos = Optional<Vector3>.Create( ds.transform.position );
    }

    void SetNextPatrolDestination()
    {
        // Tries in order: one random point in the outermost usable room of each shuffled branch,
        // the two branch-end passes, an unclaimed point in a shuffled main-path room, and finally
        // any scene patrol point.
        Belvatia.Random.RandomStream rs = Belvatia.Random.RandomStreamS.Instance.rs;

        //枝の突端から選んでいく
        foreach( DungeonTreeAnalyzer.Branch b in rs.Shuffle(Singleton<DungeonTreeAnalyzer>.Instance.Branches) )
        {
            foreach(RoomSetup room in b.roomsReversed )
            {
                // Start rooms, goal rooms and rooms without patrol points are skipped, moving on
                // toward the branch root.
                if( room.isStartRoom == true ) { continue; }
                if( room.isGoalRoom == true ) { continue; }
                if( room.PatrolPoints.Count == 0 ) { continue; }

                PatrolPoint pp = rs.Choice(room.PatrolPoints);
                // Only one random point per room is tried; if it is claimed, the whole branch is
                // left and the next branch is tried.
                if( pp.HasMaster == true ) { break; }

                _SetPatrolPoint( pp );
                return;
            }
        }

        if( _SetNextPatrolDestinationAsBranchEnd( true ) == true )
        {
            return;
        }

        // With false, a claimed pick only skips that room, so rooms nearer the root are still
        // tried.
        if( _SetNextPatrolDestinationAsBranchEnd( false ) == true )
        {
            return;
        }

        //何かマスターに捕捉されているpatrolpointを用いる
        foreach(RoomSetup room in rs.Shuffle( Singleton<DungeonTreeAnalyzer>.Instance.MainPathRooms ) )
        {
            if( room.isStartRoom == true ) { continue; }
            if( room.isGoalRoom == true ) { continue; }
            if( room.PatrolPoints.Count == 0 ) { continue; }
            
            // Here every unclaimed point in the room is a candidate, not a single random pick.
            var candidates = room.PatrolPoints.Where( pp => pp.HasMaster == false );
            if( candidates.Count() == 0 ) { continue; }

            PatrolPoint pp = rs.Choice(candidates);
            _SetPatrolPoint( pp );
            return;
        }

        // This fallback can choose a point that another master already holds.
        PatrolPoint chosen = rs.Choice(patrolPoints);
        _SetPatrolPoint( chosen );
        return;
    }

    bool _SetNextPatrolDestinationAsBranchEnd(bool avoidSameBranch)
    {
        // Returns true once a point is claimed; avoidSameBranch true leaves a branch at its first
        // claimed pick, false moves on to the next room of that branch.
        Belvatia.Random.RandomStream rs = Belvatia.Random.RandomStreamS.Instance.rs;

        foreach( DungeonTreeAnalyzer.Branch b in rs.Shuffle(Singleton<DungeonTreeAnalyzer>.Instance.Branches) )
        {
            foreach(RoomSetup room in b.roomsReversed )
            {
                if( room.isStartRoom == true ) { continue; }
                if( room.isGoalRoom == true ) { continue; }
                if( room.PatrolPoints.Count == 0 ) { continue; }

                PatrolPoint pp = rs.Choice(room.PatrolPoints);
                if( pp.HasMaster == true )
                {
                    if( avoidSameBranch == true )
                    {
                        break;
                    }
                    continue;
                }

                _SetPatrolPoint( pp );

                return true;
            }
        }

        return false;
    }

    void _SetPatrolPoint(PatrolPoint pp)
    {
        // The previous point's claim is released before the new one is registered.
        optPatrolPoint.MatchSome( a => a.RemoveMaster( this.transform ) );

        optPatrolPoint = Optional<PatrolPoint>.Create( pp );
        pp.AddMaster( this.transform );

        // The agent heads to the point's GetPosition rather than its transform position.
        enemy.agentHelper.SetDestination( pp.GetPosition() );
        lastTimeDestinationChanged = Time.time;
    }

    public void SetStatus( Status nextStatus )
    {
        status = nextStatus;
        // Stamped even when the status is unchanged, so calling SetStatus again restarts that
        // state's timers.
        lastTimeStatusWasChanged = Time.time;

        var agent = enemy.agentHelper.agent;

        // Wait and Killing have no case, so the agent keeps its speed and path unless the caller
        // stopped it.
        switch( nextStatus )
        {
            // Entering Patrol always replaces the current claim with a freshly chosen point.
            case Status.Patrol: SetAgentSpeed(false); SetNextPatrolDestination(); break;
            case Status.Search: SetAgentSpeed(true); break;
            // Resetting the sight time means the Approach give-up timer counts from here even when
            // proximity, not sight, triggered the change.
            case Status.PreApproach: lastTimeSawPlayer = Time.time; enemy.agentHelper.Stop(); break;
            case Status.Approach: SetAgentSpeed(true); break;
            case Status.Freeze: enemy.agentHelper.Stop(); break;
        }

        // PreApproach and Search play their lines, Approach leaves the current line playing,
        // Killing releases the patrol claim without touching the voice, and Patrol, Wait and
        // Freeze stop the voice.
        if( nextStatus == Status.PreApproach )
        {
            enemy.voice.PlayApproach();
        }
        else if( nextStatus == Status.Approach )
        {
            //何もしない
        }
        else if( nextStatus == Status.Killing )
        {
            ClearPatrolPoint();
        }
        else if( nextStatus == Status.Search )
        {
            enemy.voice.PlaySearch();
        }
        else
        {
            enemy.voice.Stop();
        }

        OnStatusChanged?.Invoke( nextStatus );
    }

    void SetAgentSpeed(bool isRunning)
    {
        enemy.agentHelper.agent.speed        = isRunning ? speedRun      : speedWalk;
        enemy.agentHelper.agent.angularSpeed = isRunning ? angularSpeedRun : angularSpeedWalk;
    }

    void TryKillPlayer()
    {
        // The effect is switched on only after the Killing status change and its event have run.
        if( player.TryKill() == false )
        {
            return;
        }
        SetStatus( Status.Killing );

        killingEffect.SetOn();
    }
    /// <summary>
    /// ゲームエンド時に呼び出して待機を命ずる
    /// </summary>
    public void Freeze()
    {
        // Freeze stops the agent and voice but keeps the patrol claim and any stored sound.
        killingEffect.SetOff();
        SetStatus( Status.Freeze );
    }

    /// <summary>
    /// ゲームリスタート時に呼び出してエネミーの思考を初期化する
    /// </summary>
    public void Reset(Vector3 spawnPoint)
    {
        // Stamping this makes OnHearDetectableSound ignore sounds for the next 5 seconds.
        lastTimeReset = Time.time;
        ClearPatrolPoint();
        ResetSearchPos();

        killingEffect.SetOff();

        // The old path is cleared and the agent is moved with Warp, then entering Patrol picks a
        // new destination from the spawn point.
        enemy.agentHelper.StopAndResetPath();
        enemy.agentHelper.agent.Warp( spawnPoint );

        SetStatus( Status.Patrol );
    }

    void ClearPatrolPoint()
    {
        // Releases this transform's claim on the point, if there is one, then forgets the point.
        optPatrolPoint.MatchSome(pp => pp.RemoveMaster( this.transform ) );
        optPatrolPoint = Optional<PatrolPoint>.Empty();
    }

    /// <summary>
    /// エネミーのステータス
    /// </summary>
    public enum Status
    {
        /// <summary>パトロール中</summary>
        Patrol,
        /// <summary>
        /// Heading to the position of a heard sound.
        /// </summary>
        Search,
        /// <summary>近くまで来て止まっている</summary>
        PreApproach,
        /// <summary>追跡中</summary>
        Approach,
        /// <summary>主人公を捕食中</summary>
        Killing,
        /// <summary>
        /// Standing for waitDuration seconds before returning to Patrol.
        /// </summary>
        Wait,
        /// <summary>
        /// Set at game end; its Update handler does nothing.
        /// </summary>
        Freeze,
    }
}

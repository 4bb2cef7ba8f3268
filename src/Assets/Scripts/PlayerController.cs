/*
 * Runs one footballer each frame: Update checks, in order, celebration or side exit, the walk to
 * the bench, a keeper's dive and a penalty kick, then, while play is live, what to do with the
 * ball in reach, and last where to move. Ball, goals, flags and pending user commands live on
 * MatchController, which every player reads and writes. Possession is re-taken each frame the ball
 * is in reach, by zeroing its velocity and placing it in front; Kick sets the velocity and starts
 * a half-second cooldown.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Distances are world units and speeds units per second; a tackle reaches 4 against 2.5 for
    /// ordinary control.
    /// </summary>
    private const float BallReach = 2.5f;
    private const float TackleReach = 4f;
    private const float RunSpeed = 8f;
    private const float DribblingSpeed = 12f;
    private const float DiveSpeed = 10f;
    private const float PassSpeed = 20f;
    private const float ShootSpeed = 35f;

    private MatchController matchController;

    public bool HomePlayer;
    public bool SelectedPlayer;
    public bool PassOnFirstTouch;
    public bool IsSideExitPlayer;
    public bool IsCelebrating;
    public bool IsShootingPenalty;
    public bool IsGoalkeeperJumping;
    public bool IsGoalkeeperSideJumping;
    public bool IsGoalkeeperUpJumping;
    public float DistanceFromGoal;
    public float DistanceFromDefenseGoal;
    public float ClosestOpponent;
    public Vector3 DefenseHitPoint;
    public Transform GoalkeeperBallParent;
    public TextMesh PlayerName;

    private Vector3 startPosition;
    private float startCharacterSize;
    private Vector3 facing;
    private float lastKickTime = -1f;
    private bool isRunning;

    private void Start()
    {
        matchController = MatchController.instance;
        // The spot recorded here is where a player drifts back to when not chasing and where
        // ResetPlayer puts him.
        startPosition = transform.position;
        startCharacterSize = PlayerName.characterSize;
    }

    private void Update()
    {
        if(IsCelebrating || IsSideExitPlayer)
        {
            return;
        }

        if(matchController.GoToBanch)
        {
            RunTo(HomePlayer ? matchController.HomeBanchTransform.position : matchController.AwayBanchTransform.position);
            return;
        }

        if(IsGoalkeeperSideJumping)
        {
            transform.position = Vector3.MoveTowards(transform.position, DefenseHitPoint, DiveSpeed * Time.deltaTime);
            return;
        }

        // With IsPlayerHome true, every player with HomePlayer true is on the user's side.
        bool isUserPlayer = HomePlayer == matchController.IsPlayerHome;

        if(IsShootingPenalty)
        {
            if(BallInReach(BallReach))
            {
                // Both sides shoot at HomeGoalTransform; the target index comes from
                // MatchController for user or CPU.
                Kick(matchController.HomeGoalTransform[isUserPlayer ? matchController.PenaltyPlayerTargetID : matchController.PenaltyCPUTargetID].position, ShootSpeed);
                IsShootingPenalty = false;
            }
            else
            {
                RunTo(matchController.BallTransform.position);
            }
            return;
        }

        if(!matchController.PlayingMatch || matchController.IsGoalScored || matchController.IsBallExit)
        {
            return;
        }

        Vector3 goalDirection = OpponentGoalPosition() - transform.position;

        // The cooldown stops a kicker re-taking the ball he just kicked: at timeScale 0.65 a pass
        // moves only 0.26 units per frame, still within 2.5.
        if(BallInReach(BallReach) && Time.time > lastKickTime + 0.5f)
        {
            TakeBall();

            // A goalkeeper, or a player told to pass on first touch, passes straight to the freest
            // teammate.
            if(PassOnFirstTouch || matchController.IsGoalkeeperBall)
            {
                PassOnFirstTouch = false;
                Pass(matchController.FreestPlayerFromOpponents(HomePlayer, this, false), goalDirection);
                return;
            }

            if(!isUserPlayer)
            {
                // CPU carrier: shoots inside 20 units, passes when an opponent is within 3,
                // otherwise runs at goal, the ball following as each frame in reach re-takes it.
                if(DistanceFromGoal < 20f)
                {
                    Kick(matchController.MinorAngleGoalTarget(HomePlayer, goalDirection, transform.position), ShootSpeed);
                }
                else if(ClosestOpponent < 3f)
                {
                    Pass(matchController.FreestPlayerFromOpponents(HomePlayer, this, false), goalDirection);
                }
                else
                {
                    RunTo(OpponentGoalPosition());
                }
                return;
            }

            Vector3 direction = JoystickDirection();
            // Without stick input the user's shot or pass aims toward the opponent goal.
            if(direction == Vector3.zero)
            {
                direction = goalDirection;
            }

            if(matchController.IsShootPending)
            {
                matchController.IsShootPending = false;
                Kick(matchController.MinorAngleGoalTarget(HomePlayer, direction, transform.position), ShootSpeed);
                return;
            }

            if(matchController.IsPassPending)
            {
                matchController.IsPassPending = false;
                PlayerController receiver = matchController.MinorAnglePlayer(HomePlayer, direction, transform.position);
                Pass(receiver, direction);
                matchController.SelectPlayer(receiver);
                return;
            }
        }

        // Only the selected user player follows the stick; the CPU side's closest player chases
        // the ball, PressureLevel 1 or above sends the user side's closest too and level 2 the
        // second closest; the rest return to their start spots.
        if(isUserPlayer && SelectedPlayer)
        {
            Move(JoystickDirection(), matchController.IsDribbling ? DribblingSpeed : RunSpeed);
        }
        else if(!isUserPlayer && matchController.ClosestPlayerFromBall(HomePlayer, false) == this
            || isUserPlayer && matchController.PressureLevel >= 1 && matchController.ClosestPlayerFromBall(HomePlayer, true) == this
            || isUserPlayer && matchController.PressureLevel == 2 && matchController.SecondClosestPlayerFromBall(HomePlayer) == this)
        {
            RunTo(matchController.BallTransform.position);
        }
        else
        {
            RunTo(startPosition);
        }
    }

    public void ResetPlayer()
    {
        transform.position = startPosition;
        PassOnFirstTouch = false;
        IsSideExitPlayer = false;
        IsShootingPenalty = false;
        IsCelebrating = false;
        IsGoalkeeperSideJumping = false;
        PlayerName.characterSize = startCharacterSize;
        isRunning = false;

        Animator playerAnimator = GetComponentInChildren<Animator>();
        if(playerAnimator)
        {
            playerAnimator.SetTrigger("idle");
        }
    }

    public void PerformTackle()
    {
        Animator playerAnimator = GetComponentInChildren<Animator>();
        if(playerAnimator)
        {
            playerAnimator.SetTrigger("tackle");
        }

        if(BallInReach(TackleReach))
        {
            TakeBall();
        }
    }

    private bool BallInReach(float reach)
    {
        // The distance includes height: ball at 0.5 and player at 1 already differ by 0.5.
        return (matchController.BallTransform.position - transform.position).magnitude < reach;
    }

    private Vector3 OpponentGoalPosition()
    {
        return HomePlayer ? matchController.AwayGoalTransform[0].position : matchController.HomeGoalTransform[0].position;
    }

    private Vector3 JoystickDirection()
    {
        return new Vector3(UltimateJoystick.GetHorizontalAxis("General"), 0f, UltimateJoystick.GetVerticalAxis("General"));
    }

    private void TakeBall()
    {
        if(facing == Vector3.zero)
        {
            // Before the first move facing is zero, so the ball is placed one unit toward the
            // opponent goal along x.
            facing = new Vector3(OpponentGoalPosition().x - transform.position.x, 0f, 0f).normalized;
        }

        matchController.BallTransform.gameObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
        // Zeroing velocity and placing the ball one unit ahead at height 0.5 keeps it with the
        // carrier.
        matchController.BallTransform.position = new Vector3(transform.position.x + facing.x, 0.5f, transform.position.z + facing.z);

        if(matchController.LastPlayerTouch && matchController.LastPlayerTouch.HomePlayer != HomePlayer)
        {
            // When the ball changes sides, the player who lost it gets the same half-second
            // cooldown as a kicker, so he cannot snatch it straight back.
            matchController.LastPlayerTouch.lastKickTime = Time.time;
        }

        matchController.LastPlayerTouch = this;
        matchController.IsHomeBall = HomePlayer;
        matchController.IsGoalkeeperBall = this == (HomePlayer ? matchController.HomeTeamPlayers[0] : matchController.AwayTeamPlayers[0]);
        matchController.UpdateTextCommandButtons();

        if(HomePlayer == matchController.IsPlayerHome)
        {
            matchController.SelectPlayer(this);
        }
    }

    private void Kick(Vector3 target, float speed)
    {
        // Velocity is the unit vector to the target times speed, height included, so a shot at a
        // target 1 unit high rises from the ball's 0.5.
        matchController.BallTransform.gameObject.GetComponent<Rigidbody>().velocity = (target - matchController.BallTransform.position).normalized * speed;
        matchController.IsGoalkeeperBall = false;
        lastKickTime = Time.time;
    }

    // A pass whose receiver is the passer himself goes along the pass's direction.
    private void Pass(PlayerController receiver, Vector3 direction)
    {
        Kick(receiver == this ? matchController.BallTransform.position + direction : receiver.transform.position, PassSpeed);
    }

    private void RunTo(Vector3 target)
    {
        Vector3 direction = target - transform.position;
        direction.y = 0f;
        // Within 0.5 units of the target the player counts as arrived and stands.
        Move(direction.magnitude > 0.5f ? direction : Vector3.zero, RunSpeed);
    }

    private void Move(Vector3 direction, float speed)
    {
        Animator playerAnimator = GetComponentInChildren<Animator>();

        if(direction.magnitude < 0.1f)
        {
            // isRunning keeps the animator triggers to changes of state, so run and idle are not
            // set every frame.
            if(isRunning && playerAnimator)
            {
                playerAnimator.ResetTrigger("run");
                playerAnimator.SetTrigger("idle");
            }
            isRunning = false;
            return;
        }

        facing = direction.normalized;
        // Moving by speed times deltaTime makes pace independent of frame length: at RunSpeed 8
        // and a 0.013-second frame, 0.104 units.
        transform.position += facing * speed * Time.deltaTime;

        if(playerAnimator)
        {
            // Only the model child turns toward travel.
            playerAnimator.transform.rotation = Quaternion.LookRotation(facing);
            if(!isRunning)
            {
                playerAnimator.ResetTrigger("idle");
                playerAnimator.SetTrigger("run");
            }
        }
        isRunning = true;
    }
}

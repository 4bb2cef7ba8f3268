/*
 * Runs one football match scene through a singleton exposed as instance. It holds both squads as
 * PlayerController arrays, plus the ball and the marker transforms for goals, corners, goal kicks
 * and celebrations. A coroutine that restarts itself refreshes every player's distances to both
 * goals and to the nearest counted opponent about every 0.1 s. The ranking queries (closest,
 * second closest, freest, best angle) sort players on those cached values and on the ball position
 * projected along its velocity. Button handlers turn taps into flags such as IsPassPending,
 * IsShootPending, PressureLevel and JustTackle, reading them as attack or defence by comparing
 * IsPlayerHome with IsHomeBall; goals, exits and the PenaltyRound-driven shoot-out run as timed
 * coroutines that reposition the ball and players and then clear their flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Index 0 of each team array is used as the goalkeeper slot by goal kicks, penalties and
/// GeneratePlayers, so the outfield queries start their loops at 1. Several loops index
/// HomeTeamPlayers and AwayTeamPlayers with one shared counter, so both arrays must be the same
/// length. The shoot-out addresses index 10 - PenaltyRound, which needs at least 11 players per
/// team.
/// </summary>
public class MatchController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake so other components can read it from their own Start; if several
    /// MatchControllers exist, the last one to wake is kept.
    /// </summary>
    public static MatchController instance;

    /// <summary>
    /// Filled from the other singletons in Start; both stay null until then, so the button, goal
    /// and penalty handlers must not run earlier.
    /// </summary>
    private GameController gameController;
    private GUIManager guiManager;
    
    /// <summary>
    /// Raised by RunMatch and lowered by StopMatch, which PenaltyInit also calls.
    /// </summary>
    public bool PlayingMatch;
    /// <summary>
    /// Team in possession. Side and end-line exits set it to the team that did not touch the ball
    /// last. Equal to IsPlayerHome means the user is attacking; different means the user is
    /// defending.
    /// </summary>
    public bool IsHomeBall;
    /// <summary>
    /// Raised during the first second of PenaltyInit and lowered as soon as IsPenaltyShooting is
    /// set.
    /// </summary>
    public bool GoToBanch;
    public bool GoToExit;
    /// <summary>
    /// Team the user controls. UpdateSelectedPlayer and SelectPlayer(int) only select within this
    /// team.
    /// </summary>
    public bool IsPlayerHome;
    /// <summary>
    /// True from the first frame of GoalScoredCoroutine until the restart and the final 0.75 s wait
    /// have finished.
    /// </summary>
    public bool IsGoalScored;
    /// <summary>
    /// Raised by BallSideExit and BallBottomExit and cleared when the restart is released; IsCorner
    /// is only raised for corner restarts.
    /// </summary>
    public bool IsBallExit;
    public bool IsCorner;
    public bool IsGoalkeeperBall;
    /// <summary>
    /// Cool-down for the tackle button, held for 3.5 s by ResetTackleButton. The pass and
    /// change-player buttons clear it early while the user is defending.
    /// </summary>
    public bool JustTackle;
    public bool IsDribbling;
    /// <summary>
    /// Both pending flags are raised by their attacking buttons and cleared 3 s later by ResetShoot
    /// and ResetPass.
    /// </summary>
    public bool IsShootPending;
    public bool IsPassPending;
    /// <summary>
    /// Gate for ButtonPenaltyClick. It is raised when the target panel opens and lowered on the
    /// first accepted click, so each kick takes exactly one pick.
    /// </summary>
    public bool PenaltyAuthorization;
    /// <summary>
    /// Switches GoalScored from match scoring to shoot-out scoring. PenaltyInit sets it and this
    /// class never clears it.
    /// </summary>
    public bool IsPenaltyShooting;
    /// <summary>
    /// Cleared on every goal scored in open play.
    /// </summary>
    public bool FirstShootOK;
    bool ButtonPressureHold;
    /// <summary>
    /// 0 means no pressure, 1 a single press and 2 a double press or speed dribble. Presses only
    /// set it while the user is defending, and either release handler zeroes it.
    /// </summary>
    public int PressureLevel;
    /// <summary>
    /// Index into HomeGoalTransform; the three penalty buttons 0, 1 and 2 map to 2, 6 and 3.
    /// </summary>
    public int PenaltyPlayerTargetID;
    /// <summary>
    /// Picked in PerformPenalty from the same set {2, 6, 3}.
    /// </summary>
    public int PenaltyCPUTargetID;

    public PlayerController[] HomeTeamPlayers;
    public PlayerController[] AwayTeamPlayers;
    /// <summary>
    /// Last player to touch the ball. It decides who restarts after an exit, and it is the
    /// reference for the goal-side filters in the selection queries. ResetPlayers points it at the
    /// kick-off taker.
    /// </summary>
    public PlayerController LastPlayerTouch;
    public PlayerController LastPlayerPosse;
    /// <summary>
    /// Kept in step with each player's own SelectedPlayer flag by both SelectPlayer overloads.
    /// </summary>
    public PlayerController SelectedPlayer;
    
    public Transform BallTransform;
    public Transform HomeBanchTransform;
    public Transform AwayBanchTransform;
    public Transform ExitTransform;
    /// <summary>
    /// Index 0 is the reference point for the distance-to-goal caches. Indices 2, 3 and 6 are the
    /// penalty aim points, and MinorAngleGoalTarget scans every entry.
    /// </summary>
    public Transform[] HomeGoalTransform;
    public Transform[] AwayGoalTransform;
    /// <summary>
    /// Entries 0 and 1 serve corners taken by the away team and 2 and 3 those taken by the home
    /// team. In each pair the odd index is the bench side, meaning the exit was at z below 0.
    /// </summary>
    public Transform[] CornerTransform;
    /// <summary>
    /// Entries 0 and 1 place the home keeper and 2 and 3 the away keeper; 1 and 2 are used when the
    /// exit was at z below 0.
    /// </summary>
    public Transform[] GoalkickTransform;
    /// <summary>
    /// One entry per home player, plus index 11 for the captain, is read by CelebrationInit.
    /// </summary>
    public Transform[] CelebrationTransform;
    /// <summary>
    /// Standing spots for the away players during the celebration scene.
    /// </summary>
    public Transform[] PerfiladosTransform;
    public Transform[] FotoTransform;
    public Transform[] GoalCelebrationTransform;
    public Transform[] MiniFieldObjects;
    public Transform PenaltyShootTransform;
    public GameObject CelebrationScenaryObject;

    /// <summary>
    /// Kick counter for the shoot-out, from 0 to 10. Even values are home kicks and odd values are
    /// away kicks. The shooter index is 10 - PenaltyRound, so round 0 uses index 10 and round 9
    /// uses index 1.
    /// </summary>
    int PenaltyRound;
    
    private void Awake()
    {
        instance = this;
    }
    
    /// <summary>
    /// Marks each player's team, hides the joystick until play starts and launches the
    /// distance-refresh loop. It relies on GameController and GUIManager having set their instance
    /// fields in Awake, which Unity runs before any Start for objects loaded together.
    /// </summary>
    private void Start()
    {
        gameController = GameController.instance;
        guiManager = GUIManager.instance;

        for(int i = 0; i < HomeTeamPlayers.Length; i++)
        {
            HomeTeamPlayers[i].HomePlayer = true;
        }

        for(int i = 0; i < AwayTeamPlayers.Length; i++)
        {
            AwayTeamPlayers[i].HomePlayer = false;
        }

        UltimateJoystick.DisableJoystick("General");
        // UpdateClosestOpponent starts itself again at its end, so this single call keeps it
        // running while the component stays active.
        StartCoroutine(UpdateClosestOpponent());
    }
    
    /// <summary>
    /// Picks the starting user player immediately. When the user is defending, this needs
    /// LastPlayerTouch to be set already, which ResetPlayers does.
    /// </summary>
    public void RunMatch()
    {
        PlayingMatch = true;
        UpdateSelectedPlayer(false);
    }

    public void StopMatch()
    {
        PlayingMatch = false;
    }

    /// <summary>
    /// Resets every player, stops the ball on the centre spot, and then puts the last-index player
    /// of the team named by isHomeBall at x 0, z +1.7 (home) or -1.7 (away) with PassOnFirstTouch
    /// set.
    /// </summary>
    public void ResetPlayers(bool isHomeBall)
    {
        for(int i = 0; i < HomeTeamPlayers.Length; i++)
        {
            HomeTeamPlayers[i].ResetPlayer();
        }

        for(int i = 0; i < AwayTeamPlayers.Length; i++)
        {
            AwayTeamPlayers[i].ResetPlayer();
        }

        // Both velocities are cleared before the teleport so the ball does not keep its old
        // momentum at the centre spot.
        BallTransform.gameObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
        BallTransform.gameObject.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        BallTransform.position = new Vector3(0f, 0.5f, 0f);
        
        if(isHomeBall)
        {
            HomeTeamPlayers[HomeTeamPlayers.Length - 1].transform.position = new Vector3(0f, 1f, 1.7f);
            HomeTeamPlayers[HomeTeamPlayers.Length - 1].PassOnFirstTouch = true;
            // Makes the taker the reference for the defending-side filters straight after
            // kick-off.
            LastPlayerTouch = HomeTeamPlayers[HomeTeamPlayers.Length - 1];
        }
        else
        {
            AwayTeamPlayers[AwayTeamPlayers.Length - 1].transform.position = new Vector3(0f, 1f, -1.7f);
            AwayTeamPlayers[AwayTeamPlayers.Length - 1].PassOnFirstTouch = true;
            LastPlayerTouch = AwayTeamPlayers[AwayTeamPlayers.Length - 1];
        }
    }
    
    /// <summary>
    /// Selects the user's outfield player (index 1 up) nearest the ball's current position. When
    /// the user's team has the ball, every outfield player is a candidate. Otherwise only players
    /// closer to their own goal than LastPlayerTouch is to the goal it attacks are candidates. With
    /// changePlayer, the nearest is skipped if it is already selected, so repeated presses
    /// alternate between the two nearest.
    /// </summary>
    public void UpdateSelectedPlayer(bool changePlayer)
    {
        if(IsPlayerHome)
        {
            List<playerDistance> pd = new List<playerDistance>();
            for(int i = 1; i < HomeTeamPlayers.Length; i++)
            {
                // IsPlayerHome is true in this branch, so this test reduces to the home team
                // having the ball.
                if(IsPlayerHome == IsHomeBall)
                {
                    pd.Add(new playerDistance
                    {
                        playerID = i,
                        distance = (BallTransform.position - HomeTeamPlayers[i].transform.position).magnitude
                    });
                }
                else
                {
                    // Example: an attacker 30 units from the goal it attacks admits a defender 25
                    // units from that same goal but not one 35 units away.
                    if(HomeTeamPlayers[i].DistanceFromDefenseGoal < LastPlayerTouch.DistanceFromGoal)
                    {
                        pd.Add(new playerDistance
                        {
                            playerID = i,
                            distance = (BallTransform.position - HomeTeamPlayers[i].transform.position).magnitude
                        });
                    }
                }
            }

            // OrderBy is a stable sort, so equal distances keep their array order.
            pd = pd.OrderBy(x => x.distance).ToList();

            // With fewer than two candidates, indices 2 and 3 are appended after sorting so pd[1]
            // exists for the changePlayer case. With no candidates, pd[0] becomes index 2.
            if(pd.Count < 2)
            {
                pd.Add(new playerDistance
                {
                    playerID = 2,
                    distance = (BallTransform.position - HomeTeamPlayers[2].transform.position).magnitude
                });
                
                pd.Add(new playerDistance
                {
                    playerID = 3,
                    distance = (BallTransform.position - HomeTeamPlayers[3].transform.position).magnitude
                });
            }

            if(changePlayer)
            {
                if(HomeTeamPlayers[pd[0].playerID].SelectedPlayer)
                {
                    SelectPlayer(pd[1].playerID);
                }
                else
                {
                    SelectPlayer(pd[0].playerID);
                }
            }
            else
            {
                SelectPlayer(pd[0].playerID);
            }            
        }
        else
        {
            // Mirror of the home branch for the away squad. IsPlayerHome is false here, so the
            // first test means the away team has the ball.
            List<playerDistance> pd = new List<playerDistance>();
            for(int i = 1; i < AwayTeamPlayers.Length; i++)
            {
                if(IsPlayerHome == IsHomeBall)
                {
                    pd.Add(new playerDistance
                    {
                        playerID = i,
                        distance = (BallTransform.position - AwayTeamPlayers[i].transform.position).magnitude
                    });
                }
                else
                {
                    if(AwayTeamPlayers[i].DistanceFromDefenseGoal < LastPlayerTouch.DistanceFromGoal)
                    {
                        pd.Add(new playerDistance
                        {
                            playerID = i,
                            distance = (BallTransform.position - AwayTeamPlayers[i].transform.position).magnitude
                        });
                    }
                }
            }

            pd = pd.OrderBy(x => x.distance).ToList();

            if(pd.Count < 2)
            {
                pd.Add(new playerDistance
                {
                    playerID = 2,
                    distance = (BallTransform.position - AwayTeamPlayers[2].transform.position).magnitude
                });
                
                pd.Add(new playerDistance
                {
                    playerID = 3,
                    distance = (BallTransform.position - AwayTeamPlayers[3].transform.position).magnitude
                });
            }

            if(changePlayer)
            {
                if(AwayTeamPlayers[pd[0].playerID].SelectedPlayer)
                {
                    SelectPlayer(pd[1].playerID);
                }
                else
                {
                    SelectPlayer(pd[0].playerID);
                }
            }
            else
            {
                SelectPlayer(pd[0].playerID);
            }
        }
    }

    /// <summary>
    /// Clears the flag on every player of both teams, then selects the given index within the
    /// user's team. The clearing loop uses the home array's length for both teams.
    /// </summary>
    public void SelectPlayer(int playerID)
    {
        for(int i = 0; i < HomeTeamPlayers.Length; i++)
        {
            HomeTeamPlayers[i].SelectedPlayer = false;
            AwayTeamPlayers[i].SelectedPlayer = false;
        }

        if(IsPlayerHome)
        {
            HomeTeamPlayers[playerID].SelectedPlayer = true;
            SelectedPlayer = HomeTeamPlayers[playerID];
        }
        else
        {
            AwayTeamPlayers[playerID].SelectedPlayer = true;
            SelectedPlayer = AwayTeamPlayers[playerID];
        }
    }

    /// <summary>
    /// Performs the same clearing pass, then selects the given controller directly, whichever team
    /// it belongs to.
    /// </summary>
    public void SelectPlayer(PlayerController playerController)
    {
        for(int i = 0; i < HomeTeamPlayers.Length; i++)
        {
            HomeTeamPlayers[i].SelectedPlayer = false;
            AwayTeamPlayers[i].SelectedPlayer = false;
        }

        playerController.SelectedPlayer = true;
        SelectedPlayer = playerController;
    }

    /// <summary>
    /// Returns the outfield player of the given team nearest a projected ball position.
    /// futureBallPos adds the velocity scaled by 1% of the speed, so the lead grows with the square
    /// of the speed. At 10 units/s along x the projection is 1 unit ahead; at 20 units/s it is 4.
    /// </summary>
    public PlayerController ClosestPlayerFromBall(bool homeTeam, bool tolerance)
    {
        List<playerDistance> pd = new List<playerDistance>();
        List<playerDistance> spd = new List<playerDistance>();
        PlayerController closestPlayer;
        float extraTolerance = 0f;
        Vector3 futureBallPos = BallTransform.position + BallTransform.gameObject.GetComponent<Rigidbody>().velocity * (BallTransform.gameObject.GetComponent<Rigidbody>().velocity.magnitude * 0.01f);
        // Widens the goal-side test by 5 units, so players slightly behind the attacker still
        // count as goal-side.
        if(tolerance)
            extraTolerance = 5f;

        if(homeTeam)
        {
            for(int i = 1; i < HomeTeamPlayers.Length; i++)
            {
                // When the team being asked about has the ball, every outfield player is ranked.
                // Otherwise goal-side players go to pd and the rest to spd, and spd is used only
                // when pd is empty.
                if(IsHomeBall)
                {
                    pd.Add(new playerDistance
                    {
                        playerID = i,
                        distance = (futureBallPos - HomeTeamPlayers[i].transform.position).magnitude
                    });
                }
                else
                {
                    if(HomeTeamPlayers[i].DistanceFromDefenseGoal < LastPlayerTouch.DistanceFromGoal + extraTolerance)
                    {
                        pd.Add(new playerDistance
                        {
                            playerID = i,
                            distance = (futureBallPos - HomeTeamPlayers[i].transform.position).magnitude
                        });
                    }
                    else
                    {
                        spd.Add(new playerDistance
                        {
                            playerID = i,
                            distance = (futureBallPos - HomeTeamPlayers[i].transform.position).magnitude
                        });
                    }
                }
            }
            
            pd = pd.OrderBy(x => x.distance).ToList();
            spd = spd.OrderBy(x => x.distance).ToList();
            if(pd.Count > 0)
            {
                closestPlayer = HomeTeamPlayers[pd[0].playerID];
            }
            else
            {
                // Every outfield player lands in either pd or spd, so spd has entries whenever pd
                // is empty and the team has any outfield player.
                closestPlayer = HomeTeamPlayers[spd[0].playerID];
            }
        }
        else
        {
            for(int i = 1; i < AwayTeamPlayers.Length; i++)
            {
                if(!IsHomeBall)
                {
                    pd.Add(new playerDistance
                    {
                        playerID = i,
                        distance = (futureBallPos - AwayTeamPlayers[i].transform.position).magnitude
                    });
                }
                else
                {
                    if(AwayTeamPlayers[i].DistanceFromDefenseGoal < LastPlayerTouch.DistanceFromGoal + extraTolerance)
                    {
                        pd.Add(new playerDistance
                        {
                            playerID = i,
                            distance = (futureBallPos - AwayTeamPlayers[i].transform.position).magnitude
                        });
                    }
                    else
                    {
                        spd.Add(new playerDistance
                        {
                            playerID = i,
                            distance = (futureBallPos - AwayTeamPlayers[i].transform.position).magnitude
                        });
                    }
                }
            }
            
            pd = pd.OrderBy(x => x.distance).ToList();
            spd = spd.OrderBy(x => x.distance).ToList();
            if(pd.Count > 0)
            {
                closestPlayer = AwayTeamPlayers[pd[0].playerID];
            }
            else
            {
                closestPlayer = AwayTeamPlayers[spd[0].playerID];
            }
        }

        return closestPlayer;
    }

    /// <summary>
    /// Works like ClosestPlayerFromBall but returns the second-ranked player. It uses a projection
    /// ten times stronger: at 10 units/s along x the point is 10 units ahead. Its goal-side test
    /// compares x coordinates instead of cached distances: home candidates need a smaller x than
    /// LastPlayerTouch, away candidates a larger x.
    /// </summary>
    public PlayerController SecondClosestPlayerFromBall(bool homeTeam)
    {
        List<playerDistance> pd = new List<playerDistance>();
        PlayerController secondClosestPlayer;
        Vector3 futureBallPos = BallTransform.position + BallTransform.gameObject.GetComponent<Rigidbody>().velocity * (BallTransform.gameObject.GetComponent<Rigidbody>().velocity.magnitude * 0.1f);

        if(homeTeam)
        {
            for(int i = 1; i < HomeTeamPlayers.Length; i++)
            {
                if(IsHomeBall)
                {
                    pd.Add(new playerDistance
                    {
                        playerID = i,
                        distance = (futureBallPos - HomeTeamPlayers[i].transform.position).magnitude
                    });
                }
                else
                {
                    if(HomeTeamPlayers[i].transform.position.x < LastPlayerTouch.transform.position.x)
                    {
                        pd.Add(new playerDistance
                        {
                            playerID = i,
                            distance = (futureBallPos - HomeTeamPlayers[i].transform.position).magnitude
                        });
                    }
                }
            }
            
            pd = pd.OrderBy(x => x.distance).ToList();
            // With fewer than two candidates it falls back to index 3 of that team.
            if(pd.Count > 1)
            {
                secondClosestPlayer = HomeTeamPlayers[pd[1].playerID];
            }
            else
            {
                secondClosestPlayer = HomeTeamPlayers[3];
            }
        }
        else
        {
            for(int i = 1; i < AwayTeamPlayers.Length; i++)
            {
                if(!IsHomeBall)
                {
                    pd.Add(new playerDistance
                    {
                        playerID = i,
                        distance = (futureBallPos - AwayTeamPlayers[i].transform.position).magnitude
                    });
                }
                else
                {
                    if(AwayTeamPlayers[i].transform.position.x > LastPlayerTouch.transform.position.x)
                    {
                        pd.Add(new playerDistance
                        {
                            playerID = i,
                            distance = (futureBallPos - AwayTeamPlayers[i].transform.position).magnitude
                        });
                    }
                }
            }
            
            pd = pd.OrderBy(x => x.distance).ToList();
            if(pd.Count > 1)
            {
                secondClosestPlayer = AwayTeamPlayers[pd[1].playerID];
            }
            else
            {
                secondClosestPlayer = AwayTeamPlayers[3];
            }
        }

        return secondClosestPlayer;
    }

    /// <summary>
    /// Ranks teammates from index 5 up by their cached ClosestOpponent, largest first, so the
    /// player with the most room to the nearest counted opponent wins. thisPlayer is always a
    /// candidate when its index is 5 or more. Other teammates are dropped when they are more than
    /// 50 units away or closer than 5, too far back compared with thisPlayer, or blocked by a
    /// layer-16 collider within 50 units along the ray.
    /// </summary>
    public PlayerController FreestPlayerFromOpponents(bool homeTeam, PlayerController thisPlayer, bool returnSecond)
    {
        List<playerDistance> pd = new List<playerDistance>();
        PlayerController freestPlayer;
        
        if(homeTeam)
        {
            for(int i = 5; i < HomeTeamPlayers.Length; i++)
            {
                RaycastHit hit;
                // lineBarrier is 30% of the teammate's distance to goal. Example: a teammate 60
                // units from goal gives 18, so it is kept only if thisPlayer is at least 42 from
                // goal, meaning the teammate is at most 18 units further back.
                float lineBarrier = (30f * HomeTeamPlayers[i].DistanceFromGoal) / 100f;

                if(thisPlayer == HomeTeamPlayers[i])
                {
                    pd.Add(new playerDistance
                    {
                        playerID = i,
                        distance = HomeTeamPlayers[i].ClosestOpponent
                    });
                    continue;
                }

                if((HomeTeamPlayers[i].transform.position - thisPlayer.transform.position).magnitude > 50f)
                    continue;

                if(HomeTeamPlayers[i].DistanceFromGoal - lineBarrier > thisPlayer.DistanceFromGoal)
                    continue;

                if((HomeTeamPlayers[i].transform.position - thisPlayer.transform.position).magnitude < 5f)
                    continue;

                // Only the first collider hit along the ray is examined; a hit on any other layer,
                // or one at 50 units or more, keeps the teammate.
                if(Physics.Raycast(thisPlayer.transform.position, HomeTeamPlayers[i].transform.position - thisPlayer.transform.position, out hit))
                {
                    if(hit.collider.gameObject.layer == 16)
                    {
                        if(hit.distance < 50f)
                        {
                            continue;
                        }
                    }
                }

                pd.Add(new playerDistance
                {
                    playerID = i,
                    distance = HomeTeamPlayers[i].ClosestOpponent
                });
            }
            
            pd = pd.OrderByDescending(x => x.distance).ToList();
            
            // returnSecond asks for the runner-up. When the list is too short for the request,
            // thisPlayer itself is returned.
            if(pd.Count > 0 && !returnSecond)
            {
                freestPlayer = HomeTeamPlayers[pd[0].playerID];
            }
            else if(pd.Count > 1 && returnSecond)
            {
                freestPlayer = HomeTeamPlayers[pd[1].playerID];
            }
            else
            {
                freestPlayer = thisPlayer;
            }
        }
        else
        {
            for(int i = 5; i < AwayTeamPlayers.Length; i++)
            {
                RaycastHit hit;
                float lineBarrier = (30f * AwayTeamPlayers[i].DistanceFromGoal) / 100f;

                if(thisPlayer == AwayTeamPlayers[i])
                {
                    pd.Add(new playerDistance
                    {
                        playerID = i,
                        distance = AwayTeamPlayers[i].ClosestOpponent
                    });
                    continue;
                }

                if((AwayTeamPlayers[i].transform.position - thisPlayer.transform.position).magnitude > 50f)
                    continue;

                if(AwayTeamPlayers[i].DistanceFromGoal - lineBarrier > thisPlayer.DistanceFromGoal)
                    continue;
                
                if((AwayTeamPlayers[i].transform.position - thisPlayer.transform.position).magnitude < 5f)
                    continue;

                // The away branch tests layer 15 where the home branch tests 16.
                if(Physics.Raycast(thisPlayer.transform.position, AwayTeamPlayers[i].transform.position - thisPlayer.transform.position, out hit))
                {
                    if(hit.collider.gameObject.layer == 15)
                    {
                        if(hit.distance < 50f)
                        {
                            continue;
                        }
                    }
                }

                pd.Add(new playerDistance
                {
                    playerID = i,
                    distance = AwayTeamPlayers[i].ClosestOpponent
                });
            }
            
            pd = pd.OrderByDescending(x => x.distance).ToList();
            
            if(pd.Count > 0 && !returnSecond)
            {
                freestPlayer = AwayTeamPlayers[pd[0].playerID];
            }
            else if(pd.Count > 1 && returnSecond)
            {
                freestPlayer = AwayTeamPlayers[pd[1].playerID];
            }
            else
            {
                freestPlayer = thisPlayer;
            }
        }

        return freestPlayer;
    }

    /// <summary>
    /// Finds the teammate best lined up with initialDirection from currentPosition, goalkeeper
    /// included and SelectedPlayer excluded, defaulting to SelectedPlayer. A player is accepted
    /// when its angle is under the last accepted angle plus 15 degrees and it is nearer than the
    /// last accepted distance. The limits start at 30 degrees and 80 units, and each acceptance
    /// tightens both. Example: 40 degrees at 30 units is accepted (40 &lt; 45, 30 &lt; 80); a later
    /// player at 20 degrees and 50 units is rejected because 50 &gt; 30.
    /// </summary>
    public PlayerController MinorAnglePlayer(bool homeTeam, Vector3 initialDirection, Vector3 currentPosition)
    {
        float angle = 30f;
        float lowDistance = 80f;
        PlayerController closestAnglePlayer = SelectedPlayer;

        if(homeTeam)
        {
            for(int i = 0; i < HomeTeamPlayers.Length; i++)
            {
                if(Mathf.Abs(Vector3.Angle(initialDirection, HomeTeamPlayers[i].transform.position - currentPosition)) < angle + 15f && HomeTeamPlayers[i] != SelectedPlayer)
                {
                    if((HomeTeamPlayers[i].transform.position - currentPosition).magnitude < lowDistance)
                    {
                        angle = Vector3.Angle(initialDirection, HomeTeamPlayers[i].transform.position - currentPosition);
                        lowDistance = (HomeTeamPlayers[i].transform.position - currentPosition).magnitude;
                        closestAnglePlayer = HomeTeamPlayers[i];
                    }
                }
            }
        }
        else
        {
            for(int i = 0; i < AwayTeamPlayers.Length; i++)
            {
                if(Mathf.Abs(Vector3.Angle(initialDirection, AwayTeamPlayers[i].transform.position - currentPosition)) < angle + 15f && AwayTeamPlayers[i] != SelectedPlayer)
                {
                    if((AwayTeamPlayers[i].transform.position - currentPosition).magnitude < lowDistance)
                    {
                        angle = Vector3.Angle(initialDirection, AwayTeamPlayers[i].transform.position - currentPosition);
                        lowDistance = (AwayTeamPlayers[i].transform.position - currentPosition).magnitude;
                        closestAnglePlayer = AwayTeamPlayers[i];
                    }
                }
            }
        }

        return closestAnglePlayer;
    }

    /// <summary>
    /// Returns the aim point in the opposing goal whose direction from currentPosition has the
    /// smallest angle to initialDirection; home shoots at AwayGoalTransform and away at
    /// HomeGoalTransform. An empty array yields Vector3.zero.
    /// </summary>
    public Vector3 MinorAngleGoalTarget(bool homeTeam, Vector3 initialDirection, Vector3 currentPosition)
    {
        float angle = 180f;
        Vector3 targetPosition = Vector3.zero;

        if(homeTeam)
        {
            for(int i = 0; i < AwayGoalTransform.Length; i++)
            {
                if(Vector3.Angle(initialDirection, AwayGoalTransform[i].transform.position - currentPosition) < angle)
                {
                    angle = Vector3.Angle(initialDirection, AwayGoalTransform[i].transform.position - currentPosition);
                    targetPosition = AwayGoalTransform[i].transform.position;
                }
            }
        }
        else
        {
            for(int i = 0; i < HomeGoalTransform.Length; i++)
            {
                if(Vector3.Angle(initialDirection, HomeGoalTransform[i].transform.position - currentPosition) < angle)
                {
                    angle = Vector3.Angle(initialDirection, HomeGoalTransform[i].transform.position - currentPosition);
                    targetPosition = HomeGoalTransform[i].transform.position;
                }
            }
        }

        return targetPosition;
    }

    /// <summary>
    /// Records the hold. Only when the user is defending does it set PressureLevel, to 2 for a
    /// double press or 1 otherwise; while attacking the level is left as it was.
    /// </summary>
    public void ButtonPressureClick(bool isDouble)
    {
        ButtonPressureHold = true;
        if(IsHomeBall != IsPlayerHome)
        {
            if(isDouble)
            {
                PressureLevel = 2;
            }
            else
            {
                PressureLevel = 1;
            }
        }
    }
    
    public void ButtonPressureRelease()
    {
        PressureLevel = 0;
    }

    IEnumerator ButtonPressureReleaseCoroutine()
    {
        yield return new WaitForSeconds(3f);
        if(!ButtonPressureHold)
        {
            PressureLevel = 0;
        }
    }

    /// <summary>
    /// Always starts dribbling. While defending it also requests level-2 pressure through
    /// ButtonPressureClick(true).
    /// </summary>
    public void ButtonSpeedDribblingClick()
    {
        if(IsPlayerHome != IsHomeBall)
        {
            ButtonPressureClick(true);
            IsDribbling = true;
        }
        else
        {
            IsDribbling = true;
        }
    }

    /// <summary>
    /// Clears both pressure and dribbling, whichever role set them.
    /// </summary>
    public void ButtonSpeedDribblingRelease()
    {
        PressureLevel = 0;
        IsDribbling = false;
    }

    /// <summary>
    /// When defending, the pass button switches to the other of the two nearest goal-side players
    /// and ends the tackle cool-down. When attacking, it raises IsPassPending, which ResetPass
    /// clears after 3 s.
    /// </summary>
    public void ButtonPassClick()
    {
        if(IsPlayerHome != IsHomeBall)
        {
            UpdateSelectedPlayer(true);
            JustTackle = false;
        }
        else
        {
            IsPassPending = true;
            StartCoroutine(ResetPass());
        }        
    }

    /// <summary>
    /// When defending, this acts as the tackle button. When attacking, it raises IsShootPending for
    /// ResetShoot to clear. Each press starts its own timer, so an earlier timer can clear the flag
    /// less than 3 s after a later press.
    /// </summary>
    public void ButtonShootClick()
    {
        if(IsPlayerHome != IsHomeBall)
        {
            ButtonTackleClick();
        }
        else
        {
            IsShootPending = true;
            StartCoroutine(ResetShoot());
        }
    }

    /// <summary>
    /// Ignored while JustTackle is set. StartCoroutine runs ResetTackleButton up to its first
    /// yield, so JustTackle is already true when PerformTackle is called.
    /// </summary>
    public void ButtonTackleClick()
    {
        if(!JustTackle)
        {
            StartCoroutine("ResetTackleButton");
            SelectedPlayer.PerformTackle();
        }
    }

    /// <summary>
    /// Only ends the tackle cool-down while defending; the selection itself is not changed here.
    /// </summary>
    public void ButtonChangePlayerClick()
    {
        if(IsPlayerHome != IsHomeBall)
        {
            JustTackle = false;
        }
    }

    /// <summary>
    /// Freezes game time and pauses AudioSources[1]. Every WaitForSeconds in this class uses scaled
    /// time, so the goal, exit and penalty coroutines stall while paused.
    /// </summary>
    public void ButtonPauseClick()
    {
        guiManager.EnablePanel(29);
        Time.timeScale = 0f;
        gameController.AudioSources[1].Pause();
    }

    /// <summary>
    /// Restores the time scale to 0.65, not 1, and plays AudioSources[1] again.
    /// </summary>
    public void ButtonUnpauseClick()
    {
        guiManager.DisablePanel(29);
        Time.timeScale = 0.65f;
        gameController.AudioSources[1].Play();
    }

    IEnumerator ResetShoot()
    {
        yield return new WaitForSeconds(3f);
        IsShootPending = false;
    }

    IEnumerator ResetPass()
    {
        yield return new WaitForSeconds(3f);
        IsPassPending = false;
    }

    /// <summary>
    /// The flag is raised before the yield and cleared 3.5 s later, even if another handler already
    /// cleared it in between.
    /// </summary>
    private IEnumerator ResetTackleButton()
    {
        JustTackle = true;
        yield return new WaitForSeconds(3.5f);
        JustTackle = false;
    }
    
    /// <summary>
    /// For each player, ClosestOpponent becomes the distance to the nearest opponent within 100
    /// units that passes a depth test; if none passes, the previous value stays. lineBarrier is 4
    /// units plus 4% of the player's distance to goal. Example: at 50 units from goal it is 6, so
    /// an opponent counts only when its distance to its own goal is under 56.
    /// </summary>
    private IEnumerator UpdateClosestOpponent()
    {
        yield return new WaitForSeconds(0.1f);
        for(int i = 0; i < HomeTeamPlayers.Length; i++)
        {
            float totalDistance = 100f;
            for(int j = 0; j < AwayTeamPlayers.Length; j++)
            {
                float lineBarrier = 4f + (4f * HomeTeamPlayers[i].DistanceFromGoal) / 100f;
                if((AwayTeamPlayers[j].transform.position - HomeTeamPlayers[i].transform.position).magnitude < totalDistance && HomeTeamPlayers[i].DistanceFromGoal > AwayTeamPlayers[j].DistanceFromDefenseGoal - lineBarrier)
                {
                    HomeTeamPlayers[i].ClosestOpponent = (AwayTeamPlayers[j].transform.position - HomeTeamPlayers[i].transform.position).magnitude;
                    totalDistance = HomeTeamPlayers[i].ClosestOpponent;
                }

                // Both goal distances are rewritten on every inner iteration. The first opponent
                // compared therefore uses the player's value from the previous pass, and the home
                // loop reads the away team's DistanceFromDefenseGoal from the previous pass.
                HomeTeamPlayers[i].DistanceFromGoal = (AwayGoalTransform[0].position - HomeTeamPlayers[i].transform.position).magnitude;
                HomeTeamPlayers[i].DistanceFromDefenseGoal = (HomeGoalTransform[0].position - HomeTeamPlayers[i].transform.position).magnitude;
            }
        }
        
        for(int i = 0; i < AwayTeamPlayers.Length; i++)
        {
            float totalDistance = 100f;
            for(int j = 0; j < HomeTeamPlayers.Length; j++)
            {
                float lineBarrier = 4f + (4f * AwayTeamPlayers[i].DistanceFromGoal) / 100f;
                if((HomeTeamPlayers[j].transform.position - AwayTeamPlayers[i].transform.position).magnitude < totalDistance && AwayTeamPlayers[i].DistanceFromGoal > HomeTeamPlayers[j].DistanceFromDefenseGoal - lineBarrier)
                {
                    AwayTeamPlayers[i].ClosestOpponent = (HomeTeamPlayers[j].transform.position - AwayTeamPlayers[i].transform.position).magnitude;
                    totalDistance = AwayTeamPlayers[i].ClosestOpponent;
                }

                AwayTeamPlayers[i].DistanceFromGoal = (HomeGoalTransform[0].position - AwayTeamPlayers[i].transform.position).magnitude;
                AwayTeamPlayers[i].DistanceFromDefenseGoal = (AwayGoalTransform[0].position - AwayTeamPlayers[i].transform.position).magnitude;
            }
        }

        // Starting a fresh copy at the end repeats the refresh with a 0.1 s gap; stopping this
        // component's coroutines ends the loop.
        StartCoroutine(UpdateClosestOpponent());
    }

    /// <summary>
    /// isHomeGoal true credits the home team. In open play the score rises and GoalScoredCoroutine
    /// runs the celebration and restart. In a shoot-out the current kick's indicator (image 19 +
    /// PenaltyRound) turns green and the kicking side gets the point, home on even rounds.
    /// PerformPenalty later turns the indicator red only if it is not green.
    /// </summary>
    public void GoalScored(bool isHomeGoal)
    {
        if(!IsPenaltyShooting)
        {
            FirstShootOK = false;
            
            if(isHomeGoal)
            {
                gameController.HomeScore++;
            }
            else
            {
                gameController.AwayScore++;
            }
            
            gameController.UpdateScoreBoard();
            StartCoroutine(GoalScoredCoroutine(isHomeGoal));
        }
        else
        {
            guiManager.images[PenaltyRound + 19].color = Color.green;
            
            if(PenaltyRound % 2 == 0)
            {
                gameController.HomePenaltyScore++;
            }
            else
            {
                gameController.AwayPenaltyScore++;
            }
            StartCoroutine(GoalPenaltyScoredCoroutine());
        }
    }

    /// <summary>
    /// Timeline: celebrations and sounds start at once. After 0.5 s the camera frames the last
    /// toucher. After 3 s more the camera returns and the ball and players are reset. After 2 s the
    /// controls come back, and 0.75 s later IsGoalScored and the ball's JustCollide are cleared.
    /// </summary>
    private IEnumerator GoalScoredCoroutine(bool isHomeGoal)
    {
        IsGoalScored = true;

        for(int i = 0; i < HomeTeamPlayers.Length; i++)
        {
            if(isHomeGoal)
            {
                HomeTeamPlayers[i].GetComponentInChildren<Animator>().ResetTrigger("idle");
                HomeTeamPlayers[i].GetComponentInChildren<Animator>().ResetTrigger("run");
                // Random.Range with int bounds excludes the upper bound, so the trigger is
                // celebrate-3, celebrate-4 or celebrate-5.
                HomeTeamPlayers[i].GetComponentInChildren<Animator>().SetTrigger("celebrate-" + UnityEngine.Random.Range(3, 6).ToString());
                
                // Conceding players in a goalkeeper jump keep that animation instead of switching
                // to suffering.
                if(!AwayTeamPlayers[i].IsGoalkeeperSideJumping && !AwayTeamPlayers[i].IsGoalkeeperUpJumping)
                {
                    AwayTeamPlayers[i].GetComponentInChildren<Animator>().SetTrigger("suffering");
                }
            }
            else
            {
                if(!HomeTeamPlayers[i].IsGoalkeeperSideJumping && !HomeTeamPlayers[i].IsGoalkeeperUpJumping)
                {
                    HomeTeamPlayers[i].GetComponentInChildren<Animator>().SetTrigger("suffering");
                }

                AwayTeamPlayers[i].GetComponentInChildren<Animator>().ResetTrigger("idle");
                AwayTeamPlayers[i].GetComponentInChildren<Animator>().ResetTrigger("run");
                AwayTeamPlayers[i].GetComponentInChildren<Animator>().SetTrigger("celebrate-" + UnityEngine.Random.Range(3, 6).ToString());
            }
        }
            
        gameController.AudioSources[5].Play();
        gameController.AudioSources[2].Play();
        gameController.GoalParticles.Play();
        guiManager.DisablePanel(17);
        UltimateJoystick.DisableJoystick("General");

        yield return new WaitForSeconds(0.5f);

        // The camera point is 3.5 units ahead of where the scorer's model faces, looking back at a
        // spot 1 unit above the scorer; positionID is set to 99 and returns to 0 three seconds
        // later.
        gameController.cameraSmoothFollow.tempPosition = LastPlayerTouch.transform.position + LastPlayerTouch.gameObject.GetComponentInChildren<Animator>().transform.rotation * Vector3.forward * 3.5f;
        gameController.cameraSmoothFollow.tempRotation = Quaternion.LookRotation((LastPlayerTouch.transform.position + new Vector3(0f, 1f, 0f)) - gameController.cameraSmoothFollow.tempPosition, Vector3.up);
        gameController.cameraSmoothFollow.positionID = 99;

        yield return new WaitForSeconds(3f);
        gameController.cameraSmoothFollow.positionID = 0;
        gameController.cameraSmoothFollow.transform.position = gameController.cameraSmoothFollow.initialPosition;

        BallTransform.gameObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
        BallTransform.gameObject.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        BallTransform.position = new Vector3(0f, 1f, 0f);
        // The side that conceded is given the kick-off.
        ResetPlayers(!isHomeGoal);
        gameController.RefereeParent.GetComponent<RefereeController>().ResetPosition();
        
        for(int i = 0; i < HomeTeamPlayers.Length; i++)
        {
            HomeTeamPlayers[i].GetComponentInChildren<Animator>().ResetTrigger("run");
            HomeTeamPlayers[i].GetComponentInChildren<Animator>().SetTrigger("idle");
            AwayTeamPlayers[i].GetComponentInChildren<Animator>().ResetTrigger("run");
            AwayTeamPlayers[i].GetComponentInChildren<Animator>().SetTrigger("idle");
        }

        guiManager.DisablePanel(18);
        gameController.AudioSources[2].Play();

        yield return new WaitForSeconds(2f);
        guiManager.EnablePanel(17);
        UltimateJoystick.EnableJoystick("General");
        UltimateJoystick.GetUltimateJoystick("General").UpdatePositioning();
        yield return new WaitForSeconds(0.75f);
        
        IsGoalScored = false;
        BallTransform.gameObject.GetComponent<BallObject>().JustCollide = false;
    }
    
    /// <summary>
    /// Same celebration as an open-play goal, but it also marks players IsCelebrating, which
    /// PerformPenalty clears after the kick. Two seconds later the ball's JustCollide is cleared.
    /// No repositioning happens here; PerformPenalty lays out the next kick.
    /// </summary>
    private IEnumerator GoalPenaltyScoredCoroutine()
    {
        for(int i = 0; i < HomeTeamPlayers.Length; i++)
        {
            if(PenaltyRound % 2 == 0)
            {
                HomeTeamPlayers[i].GetComponentInChildren<Animator>().ResetTrigger("run");
                HomeTeamPlayers[i].GetComponentInChildren<Animator>().ResetTrigger("idle");
                HomeTeamPlayers[i].IsCelebrating = true;
                HomeTeamPlayers[i].GetComponentInChildren<Animator>().SetTrigger("celebrate-" + UnityEngine.Random.Range(3, 6).ToString());
                if(!AwayTeamPlayers[i].IsGoalkeeperSideJumping && !AwayTeamPlayers[i].IsGoalkeeperUpJumping)
                {
                    AwayTeamPlayers[i].GetComponentInChildren<Animator>().SetTrigger("suffering");
                }
            }
            else
            {
                if(!HomeTeamPlayers[i].IsGoalkeeperSideJumping && !HomeTeamPlayers[i].IsGoalkeeperUpJumping)
                {
                    HomeTeamPlayers[i].GetComponentInChildren<Animator>().SetTrigger("suffering");
                }
                AwayTeamPlayers[i].GetComponentInChildren<Animator>().ResetTrigger("run");
                AwayTeamPlayers[i].GetComponentInChildren<Animator>().ResetTrigger("idle");
                AwayTeamPlayers[i].IsCelebrating = true;
                AwayTeamPlayers[i].GetComponentInChildren<Animator>().SetTrigger("celebrate-" + UnityEngine.Random.Range(3, 6).ToString());
            }
        }

        gameController.AudioSources[5].Play();
        gameController.AudioSources[2].Play();
        gameController.GoalParticles.Play();

        yield return new WaitForSeconds(2f);
        BallTransform.gameObject.GetComponent<BallObject>().JustCollide = false;
    }

    /// <summary>
    /// IsBallExit is raised immediately and stays up until the throw is released.
    /// </summary>
    public void BallSideExit(Vector3 exitPosition)
    {
        IsBallExit = true;
        StartCoroutine(BallSideExitCoroutine(exitPosition));
    }

    /// <summary>
    /// Possession goes to the team that did not touch last. After 1 s the ball stops on the line at
    /// z = ±41, following the sign of the exit. The taker (index 4) stands 0.7 beyond the line and
    /// the receiver (index 1) 8 inside it. Example: an exit at z = 43 gives ball z 41, taker z 41.7
    /// and receiver z 33.
    /// </summary>
    private IEnumerator BallSideExitCoroutine(Vector3 exitPosition)
    {
        gameController.AudioSources[2].Play();
        IsHomeBall = !LastPlayerTouch.HomePlayer;
        yield return new WaitForSeconds(1f);

        BallTransform.gameObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
        BallTransform.gameObject.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

        float lineZ = exitPosition.z > 0 ? 41f : -41f;
        BallTransform.position = new Vector3(exitPosition.x, 0.5f, lineZ);

        float kickerPositionOffset = exitPosition.z > 0 ? 0.7f : -0.7f;
        float receiverPositionOffset = exitPosition.z > 0 ? -8f : 8f;

        if(LastPlayerTouch.HomePlayer)
        {
            AwayTeamPlayers[4].transform.position = new Vector3(exitPosition.x, 1f, lineZ + kickerPositionOffset);
            AwayTeamPlayers[1].transform.position = new Vector3(exitPosition.x, 1f, lineZ + receiverPositionOffset);
            AwayTeamPlayers[1].IsSideExitPlayer = true;
            AwayTeamPlayers[4].IsSideExitPlayer = true;

            AwayTeamPlayers[1].gameObject.GetComponentInChildren<Animator>().ResetTrigger("run");
            AwayTeamPlayers[1].gameObject.GetComponentInChildren<Animator>().SetTrigger("idle");

            AwayTeamPlayers[4].gameObject.GetComponentInChildren<Animator>().ResetTrigger("idle");
            AwayTeamPlayers[4].gameObject.GetComponentInChildren<Animator>().SetTrigger("lateral-idle");

            AwayTeamPlayers[4].gameObject.GetComponentInChildren<Animator>().transform.rotation = Quaternion.LookRotation(AwayTeamPlayers[1].transform.position - AwayTeamPlayers[4].transform.position);
            
            // The ball follows the taker's GoalkeeperBallParent for 2 s. Then the lateral-cobra
            // trigger fires, and 0.2 s later the ball is freed and sent at 30 units/s straight at
            // the receiver.
            BallTransform.gameObject.GetComponent<BallObject>().ParentTransform = AwayTeamPlayers[4].GoalkeeperBallParent;
            BallTransform.gameObject.GetComponent<BallObject>().FollowParent = true;

            yield return new WaitForSeconds(2f);
            AwayTeamPlayers[4].gameObject.GetComponentInChildren<Animator>().transform.rotation = Quaternion.LookRotation(AwayTeamPlayers[1].transform.position - AwayTeamPlayers[4].transform.position);
            AwayTeamPlayers[4].gameObject.GetComponentInChildren<Animator>().SetTrigger("lateral-cobra");
            yield return new WaitForSeconds(0.2f);
            
            BallTransform.gameObject.GetComponent<BallObject>().FollowParent = false;
            BallTransform.gameObject.GetComponent<Rigidbody>().velocity = (AwayTeamPlayers[1].transform.position - AwayTeamPlayers[4].transform.position).normalized * 30f;
            BallTransform.gameObject.GetComponent<BallObject>().JustCollide = false;
            
            // The receiver leaves IsSideExitPlayer at once and the taker 1 s later.
            AwayTeamPlayers[1].IsSideExitPlayer = false;
            IsBallExit = false;
            
            yield return new WaitForSeconds(1f);
            AwayTeamPlayers[4].IsSideExitPlayer = false;
        }
        else
        {
            HomeTeamPlayers[4].transform.position = new Vector3(exitPosition.x, 1f, lineZ + kickerPositionOffset);
            HomeTeamPlayers[1].transform.position = new Vector3(exitPosition.x, 1f, lineZ + receiverPositionOffset);
            HomeTeamPlayers[1].IsSideExitPlayer = true;
            HomeTeamPlayers[4].IsSideExitPlayer = true;

            HomeTeamPlayers[1].gameObject.GetComponentInChildren<Animator>().ResetTrigger("run");
            HomeTeamPlayers[1].gameObject.GetComponentInChildren<Animator>().SetTrigger("idle");

            HomeTeamPlayers[4].gameObject.GetComponentInChildren<Animator>().ResetTrigger("idle");
            HomeTeamPlayers[4].gameObject.GetComponentInChildren<Animator>().SetTrigger("lateral-idle");

            HomeTeamPlayers[4].gameObject.GetComponentInChildren<Animator>().transform.rotation = Quaternion.LookRotation(HomeTeamPlayers[1].transform.position - HomeTeamPlayers[4].transform.position);
            
            BallTransform.gameObject.GetComponent<BallObject>().ParentTransform = HomeTeamPlayers[4].GoalkeeperBallParent;
            BallTransform.gameObject.GetComponent<BallObject>().FollowParent = true;

            yield return new WaitForSeconds(2f);
            HomeTeamPlayers[4].gameObject.GetComponentInChildren<Animator>().transform.rotation = Quaternion.LookRotation(HomeTeamPlayers[1].transform.position - HomeTeamPlayers[4].transform.position);
            HomeTeamPlayers[4].gameObject.GetComponentInChildren<Animator>().SetTrigger("lateral-cobra");
            yield return new WaitForSeconds(0.2f);
            
            BallTransform.gameObject.GetComponent<BallObject>().FollowParent = false;
            BallTransform.gameObject.GetComponent<Rigidbody>().velocity = (HomeTeamPlayers[1].transform.position - HomeTeamPlayers[4].transform.position).normalized * 30f;
            BallTransform.gameObject.GetComponent<BallObject>().JustCollide = false;
            
            HomeTeamPlayers[1].IsSideExitPlayer = false;
            IsBallExit = false;
            
            yield return new WaitForSeconds(1f);
            HomeTeamPlayers[4].IsSideExitPlayer = false;
        }
    }

    public void BallBottomExit(bool isHomeSide, Vector3 exitPosition)
    {
        IsBallExit = true;
        StartCoroutine(BallBottomExitCoroutine(isHomeSide, exitPosition));
    }

    /// <summary>
    /// Decision table: an exit over the home side last touched by home, or over the away side last
    /// touched by away, is a corner; the other two combinations are goal kicks. In every case
    /// possession passes to the side that did not touch last.
    /// </summary>
    private IEnumerator BallBottomExitCoroutine(bool isHomeSide, Vector3 exitPosition)
    {
        gameController.AudioSources[2].Play();
        if(isHomeSide && LastPlayerTouch.HomePlayer)
        {
            IsCorner = true;
            IsHomeBall = !LastPlayerTouch.HomePlayer;
        }
        else if(!isHomeSide && !LastPlayerTouch.HomePlayer)
        {
            IsCorner = true;
            IsHomeBall = !LastPlayerTouch.HomePlayer;
        }
        else
        {
            IsHomeBall = !LastPlayerTouch.HomePlayer;
        }
        
        yield return new WaitForSeconds(1f);

        BallTransform.gameObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
        BallTransform.gameObject.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;

        bool isBanchSide = false;

        // An exit at z below 0 selects the bench-side marker of the relevant pair.
        if(exitPosition.z < 0)
        {
            isBanchSide = true;
        }
        else
        {
            isBanchSide = false;
        }

        // Corner for away: away index 1 stands 1 unit above the flag marker and 1 unit from it
        // along z, toward -z on the bench side and +z otherwise.
        if(isHomeSide && LastPlayerTouch.HomePlayer)
        {
            if(isBanchSide)
            {
                BallTransform.position = CornerTransform[1].position;
                AwayTeamPlayers[1].transform.position = CornerTransform[1].position + new Vector3(0f, 1f, -1f);
                AwayTeamPlayers[1].PassOnFirstTouch = true;
            }
            else
            {
                BallTransform.position = CornerTransform[0].position;
                AwayTeamPlayers[1].transform.position = CornerTransform[0].position + new Vector3(0f, 1f, 1f);
                AwayTeamPlayers[1].PassOnFirstTouch = true;
            }
        }
        else if(!isHomeSide && !LastPlayerTouch.HomePlayer)
        {
            if(isBanchSide)
            {
                BallTransform.position = CornerTransform[2].position;
                HomeTeamPlayers[1].transform.position = CornerTransform[2].position + new Vector3(0f, 1f, -1f);
                HomeTeamPlayers[1].PassOnFirstTouch = true;
            }
            else
            {
                BallTransform.position = CornerTransform[3].position;
                HomeTeamPlayers[1].transform.position = CornerTransform[3].position + new Vector3(0f, 1f, 1f);
                HomeTeamPlayers[1].PassOnFirstTouch = true;
            }
        }
        else if(isHomeSide && !LastPlayerTouch.HomePlayer)
        {
            // Goal kick: keeper index 0 stands 2 units along -x from the marker for home and +x
            // for away, raised 0.61, and switches from run to idle.
            if(isBanchSide)
            {
                BallTransform.position = GoalkickTransform[1].position;
                HomeTeamPlayers[0].transform.position = GoalkickTransform[1].position + new Vector3(-2f, 0.61f, 0f);
                HomeTeamPlayers[0].PassOnFirstTouch = true;
                HomeTeamPlayers[0].GetComponentInChildren<Animator>().ResetTrigger("run");
                HomeTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("idle");
            }
            else
            {
                BallTransform.position = GoalkickTransform[0].position;
                HomeTeamPlayers[0].transform.position = GoalkickTransform[0].position + new Vector3(-2f, 0.61f, 0f);
                HomeTeamPlayers[0].PassOnFirstTouch = true;
                HomeTeamPlayers[0].GetComponentInChildren<Animator>().ResetTrigger("run");
                HomeTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("idle");
            }
        }
        else if(!isHomeSide && LastPlayerTouch.HomePlayer)
        {
            if(isBanchSide)
            {
                BallTransform.position = GoalkickTransform[2].position;
                AwayTeamPlayers[0].transform.position = GoalkickTransform[2].position + new Vector3(2f, 0.61f, 0f);
                AwayTeamPlayers[0].PassOnFirstTouch = true;
                AwayTeamPlayers[0].GetComponentInChildren<Animator>().ResetTrigger("run");
                AwayTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("idle");
            }
            else
            {
                BallTransform.position = GoalkickTransform[3].position;
                AwayTeamPlayers[0].transform.position = GoalkickTransform[3].position + new Vector3(2f, 0.61f, 0f);
                AwayTeamPlayers[0].PassOnFirstTouch = true;
                AwayTeamPlayers[0].GetComponentInChildren<Animator>().ResetTrigger("run");
                AwayTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("idle");
            }
        }

        // After 3.5 s the exit flags and the ball's JustCollide are cleared.
        yield return new WaitForSeconds(3.5f);
        IsBallExit = false;
        IsCorner = false;
        BallTransform.gameObject.GetComponent<BallObject>().JustCollide = false;
    }

    /// <summary>
    /// Instantiates character models as children of each player object: prefabs 4 and 5 for the
    /// home and away index-0 slots, and 2 and 3 for the rest. Each is placed 1 unit below its
    /// parent at CharactersScale. playerGenerated is set first; CelebrationInit checks it before
    /// calling this.
    /// </summary>
    public void GeneratePlayers()
    {
        gameController.playerGenerated = true;

        GameObject instancePlayerGoalKHome = Instantiate(gameController.CharactersPrefabs[4], HomeTeamPlayers[0].gameObject.transform);
        instancePlayerGoalKHome.transform.localPosition = new Vector3(0f, -1f, 0f);
        instancePlayerGoalKHome.transform.localScale = gameController.CharactersScale;

        GameObject instancePlayerGoalKAway = Instantiate(gameController.CharactersPrefabs[5], AwayTeamPlayers[0].gameObject.transform);
        instancePlayerGoalKAway.transform.localPosition = new Vector3(0f, -1f, 0f);
        instancePlayerGoalKAway.transform.localScale = gameController.CharactersScale;

        for(int i = 1; i < HomeTeamPlayers.Length; i++)
        {
            GameObject instancePlayerHome = Instantiate(gameController.CharactersPrefabs[2], HomeTeamPlayers[i].gameObject.transform);
            instancePlayerHome.transform.localPosition = new Vector3(0f, -1f, 0f);
            instancePlayerHome.transform.localScale = gameController.CharactersScale;
        }

        for(int i = 1; i < AwayTeamPlayers.Length; i++)
        {
            GameObject instancePlayerAway = Instantiate(gameController.CharactersPrefabs[3], AwayTeamPlayers[i].gameObject.transform);
            instancePlayerAway.transform.localPosition = new Vector3(0f, -1f, 0f);
            instancePlayerAway.transform.localScale = gameController.CharactersScale;
        }
    }

    /// <summary>
    /// Builds the trophy scene. It creates the models if needed (then waits 0.1 s), activates all
    /// players, chooses the home team, fixes the away team to ID 1 and applies customization. It
    /// then places the home players on CelebrationTransform with scripted celebrations and the away
    /// players on PerfiladosTransform. With isTesting, the current home team ID is kept.
    /// </summary>
    public IEnumerator CelebrationInit(bool isTesting)
    {
        if(!gameController.playerGenerated)
        {
            GeneratePlayers();
            yield return new WaitForSeconds(0.1f);
        }


        for(int i = 0; i < HomeTeamPlayers.Length; i++)
        {
            HomeTeamPlayers[i].gameObject.SetActive(true);
            AwayTeamPlayers[i].gameObject.SetActive(true);
        }

        if(!isTesting)
        {
            if(gameController.TeamDataObjects.Length > 20)
            {
                gameController.CurrentHomeTeamID = gameController.GetWinnerTeamID(63);
            }
            else
            {
                gameController.CurrentHomeTeamID = gameController.TournamentTeamID;
            }
        }
        gameController.CurrentAwayTeamID = 1;
        gameController.PlayerCustomization();

        gameController.cameraSmoothFollow.positionID = 1;
        CelebrationScenaryObject.SetActive(true);
        
        // Celebration numbers per home index. The array has 15 entries, so HomeTeamPlayers can
        // hold at most 15 players.
        int[] celebrations = new int[] {2, 4, 3, 5, 4, 2, 3, 5, 2, 4, 5, 2, 4, 3, 5};
        
        for(int i = 0; i < HomeTeamPlayers.Length; i++)
        {
            HomeTeamPlayers[i].IsCelebrating = true;
            HomeTeamPlayers[i].transform.position = CelebrationTransform[i].position;
            HomeTeamPlayers[i].GetComponentInChildren<Animator>().gameObject.transform.rotation = CelebrationTransform[i].rotation;

            HomeTeamPlayers[i].GetComponentInChildren<Animator>().ResetTrigger("idle");
            HomeTeamPlayers[i].GetComponentInChildren<Animator>().ResetTrigger("goalkeeper-idle");
            HomeTeamPlayers[i].GetComponentInChildren<Animator>().SetTrigger("celebrate-" + celebrations[i].ToString());
        }

        // The current home team's captain, found by PlayerCaptainID, is moved from its slot to
        // CelebrationTransform[11] and given the levantar-taca trigger numbered by TrophyID, on
        // top of the celebrate trigger set in the loop.
        HomeTeamPlayers[gameController.TeamDataObjects[gameController.CurrentHomeTeamID].PlayerCaptainID].transform.position = CelebrationTransform[11].position;
        HomeTeamPlayers[gameController.TeamDataObjects[gameController.CurrentHomeTeamID].PlayerCaptainID].GetComponentInChildren<Animator>().gameObject.transform.rotation = CelebrationTransform[11].rotation;
        HomeTeamPlayers[gameController.TeamDataObjects[gameController.CurrentHomeTeamID].PlayerCaptainID].GetComponentInChildren<Animator>().SetTrigger("levantar-taca-" + gameController.TrophyID.ToString());
        
        for(int i = 0; i < AwayTeamPlayers.Length; i++)
        {
            AwayTeamPlayers[i].transform.position = PerfiladosTransform[i].position;
        }
        yield return new WaitForSeconds(1f);
    }

    /// <summary>
    /// Stops play and prepares the shoot-out: it resets PenaltyRound and both penalty scores and
    /// whitens the ten indicators (images 19 to 28). After 1 s it sets IsPenaltyShooting so
    /// GoalScored counts shoot-out goals. Panel 0 covers the switch to camera position 2 and the
    /// first layout. Two seconds later panels 27 and 28 open and PenaltyAuthorization admits the
    /// first pick.
    /// </summary>
    public IEnumerator PenaltyInit()
    {
        gameController.AudioSources[3].Play();
        GoToBanch = true;
        guiManager.DisablePanel(13);
        guiManager.DisablePanel(17);
        UltimateJoystick.DisableJoystick("General");
        StopMatch();
        
        BallTransform.gameObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
        BallTransform.gameObject.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        BallTransform.position = new Vector3(0f, 0.5f, 0f);
        PenaltyRound = 0;
        gameController.AwayPenaltyScore = 0;
        gameController.HomePenaltyScore = 0;

        for(int i = 0; i < 10; i++)
        {
            guiManager.images[i + 19].color = Color.white;
        }
        
        yield return new WaitForSeconds(1f);
        IsPenaltyShooting = true;
        GoToBanch = false;
        
        guiManager.EnablePanel(0);

        yield return new WaitForSeconds(0.5f);
        gameController.cameraSmoothFollow.positionID = 2;
        PositionPenaltyObjects();

        yield return new WaitForSeconds(1f);
        guiManager.DisablePanel(0);        
        yield return new WaitForSeconds(1f);
        
        guiManager.EnablePanel(27);
        guiManager.EnablePanel(28);
        gameController.AudioSources[3].Play();
        
        PenaltyAuthorization = true;
    }

    /// <summary>
    /// Lays out the kick for the current PenaltyRound. Shooter 10 - PenaltyRound of the kicking
    /// side stands 4 units along +x and -z from the spot, with its name hidden (characterSize 0).
    /// The defending keeper stands 12 units along -x, facing +x. The kicking side's keeper and one
    /// player of the other side are moved to the centre.
    /// </summary>
    public void PositionPenaltyObjects()
    {
        BallTransform.gameObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
        BallTransform.gameObject.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        BallTransform.position = PenaltyShootTransform.position;
        if(PenaltyRound % 2 == 0)
        {
            // outPlayerID = 11 - PenaltyRound is the other side's shooter from the previous round,
            // sent back to the centre. Round 0 gives 11 and falls back to index 5. Example: round
            // 3 moves home index 8, who shot in round 2.
            int outPlayerID = 10 - PenaltyRound + 1;
            if(outPlayerID > 10)
            {
                outPlayerID = 5;
            }

            AwayTeamPlayers[outPlayerID].transform.position = new Vector3(0f, 1f, 0f);
            HomeTeamPlayers[10 - PenaltyRound].ResetPlayer();
            HomeTeamPlayers[10 - PenaltyRound].PlayerName.characterSize = 0f;
            HomeTeamPlayers[10 - PenaltyRound].transform.position = PenaltyShootTransform.position + new Vector3(4f, 0.7f, -4f);

            AwayTeamPlayers[0].ResetPlayer();
            AwayTeamPlayers[0].transform.position = PenaltyShootTransform.position + new Vector3(-12f, 0.7f, 0f);
            AwayTeamPlayers[0].gameObject.GetComponentInChildren<Animator>().transform.rotation = Quaternion.LookRotation(new Vector3(1f, 0f, 0f));
            HomeTeamPlayers[0].transform.position = new Vector3(0f, 0.7f, 0f);
        }
        else
        {
            int outPlayerID = 10 - PenaltyRound + 1;
            if(outPlayerID > 10)
            {
                outPlayerID = 5;
            }

            HomeTeamPlayers[outPlayerID].transform.position = new Vector3(0f, 1f, 0f);
            AwayTeamPlayers[10 - PenaltyRound].ResetPlayer();
            AwayTeamPlayers[10 - PenaltyRound].PlayerName.characterSize = 0f;
            AwayTeamPlayers[10 - PenaltyRound].transform.position = PenaltyShootTransform.position + new Vector3(4f, 0.7f, -4f);

            HomeTeamPlayers[0].ResetPlayer();
            HomeTeamPlayers[0].transform.position = PenaltyShootTransform.position + new Vector3(-12f, 0.7f, 0f);
            HomeTeamPlayers[0].gameObject.GetComponentInChildren<Animator>().transform.rotation = Quaternion.LookRotation(new Vector3(1f, 0f, 0f));
            AwayTeamPlayers[0].transform.position = new Vector3(0f, 0.7f, 0f);
        }
    }
    
    /// <summary>
    /// Accepted once per kick: buttons 0, 1 and 2 map to goal targets 2, 6 and 3. Any other
    /// positionID keeps the previous target but still starts the kick.
    /// </summary>
    public void ButtonPenaltyClick(int positionID)
    {
        if(!PenaltyAuthorization)
            return;

        PenaltyAuthorization = false;
        guiManager.DisablePanel(27);
        if(positionID == 0)
        {
            PenaltyPlayerTargetID = 2;
        }
        else if(positionID == 1)
        {
            PenaltyPlayerTargetID = 6;
        }
        else if(positionID == 2)
        {
            PenaltyPlayerTargetID = 3;
        }

        StartCoroutine(PerformPenalty());
    }

    /// <summary>
    /// Resolves one kick. When the user's team shoots, the CPU keeper's target is one of the two
    /// spots the user did not pick. When the user's team keeps goal, the keeper dives to the user's
    /// pick. In that case the CPU target differs from the pick while PenaltyRound is below 4 and
    /// equals it from round 4 on.
    /// </summary>
    public IEnumerator PerformPenalty()
    {
        // Removing the pick leaves two entries, and Random.Range(0, 2) with int bounds picks index
        // 0 or 1. Example: picking 6 leaves {2, 3}.
        List<int> targets = new List<int> {2, 6, 3};
        
        if(IsPlayerHome)
        {
            if(PenaltyRound % 2 == 0)
            {
                HomeTeamPlayers[10 - PenaltyRound].IsShootingPenalty = true;
                targets.Remove(PenaltyPlayerTargetID);
                PenaltyCPUTargetID = targets[UnityEngine.Random.Range(0, 2)];

                yield return new WaitForSeconds(1f);
                AwayTeamPlayers[0].GetComponentInChildren<Animator>().ResetTrigger("goalkeeper-idle");
                AwayTeamPlayers[0].GetComponentInChildren<Animator>().ResetTrigger("run");

                // Target 2 plays jump-right, 3 plays jump-left and 6 plays flatten.
                if(PenaltyCPUTargetID == 2)
                {
                    AwayTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("goalkeeper-jump-right");
                }
                else if(PenaltyCPUTargetID == 3)
                {
                    AwayTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("goalkeeper-jump-left");
                }
                else
                {
                    AwayTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("goalkeeper-flatten");
                }
                
                // DefenseHitPoint is the chosen HomeGoalTransform point shifted 3 units along +x,
                // with z scaled toward 0 (z 5 becomes 3.5). IsGoalkeeperSideJumping is held for
                // 0.5 s.
                AwayTeamPlayers[0].DefenseHitPoint = HomeGoalTransform[PenaltyCPUTargetID].position + new Vector3(3f, 0f, 0f);
                AwayTeamPlayers[0].DefenseHitPoint = new Vector3(AwayTeamPlayers[0].DefenseHitPoint.x, AwayTeamPlayers[0].DefenseHitPoint.y, AwayTeamPlayers[0].DefenseHitPoint.z * 0.7f);
                AwayTeamPlayers[0].IsGoalkeeperSideJumping = true;
                yield return new WaitForSeconds(0.5f);
                AwayTeamPlayers[0].IsGoalkeeperSideJumping = false;
            }
            else
            {
                AwayTeamPlayers[10 - PenaltyRound].IsShootingPenalty = true;
                if(PenaltyRound < 4)
                {
                    targets.Remove(PenaltyPlayerTargetID);
                    PenaltyCPUTargetID = targets[UnityEngine.Random.Range(0, 2)];
                }
                else
                {
                    PenaltyCPUTargetID = PenaltyPlayerTargetID;
                }
                
                yield return new WaitForSeconds(1f);
                HomeTeamPlayers[0].GetComponentInChildren<Animator>().ResetTrigger("goalkeeper-idle");
                HomeTeamPlayers[0].GetComponentInChildren<Animator>().ResetTrigger("run");
                if(PenaltyPlayerTargetID == 2)
                {
                    HomeTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("goalkeeper-jump-right");
                }
                else if(PenaltyPlayerTargetID == 3)
                {
                    HomeTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("goalkeeper-jump-left");
                }
                else
                {
                    HomeTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("goalkeeper-flatten");
                }

                HomeTeamPlayers[0].DefenseHitPoint = HomeGoalTransform[PenaltyPlayerTargetID].position + new Vector3(3f, 0f, 0f);
                HomeTeamPlayers[0].DefenseHitPoint = new Vector3(HomeTeamPlayers[0].DefenseHitPoint.x, HomeTeamPlayers[0].DefenseHitPoint.y, HomeTeamPlayers[0].DefenseHitPoint.z * 0.7f);
                HomeTeamPlayers[0].IsGoalkeeperSideJumping = true;
                yield return new WaitForSeconds(0.5f);
                HomeTeamPlayers[0].IsGoalkeeperSideJumping = false;
            }
        }
        else
        {
            if(PenaltyRound % 2 == 0)
            {
                HomeTeamPlayers[10 - PenaltyRound].IsShootingPenalty = true;
                if(PenaltyRound < 4)
                {
                    targets.Remove(PenaltyPlayerTargetID);
                    PenaltyCPUTargetID = targets[UnityEngine.Random.Range(0, 2)];
                }
                else
                {
                    PenaltyCPUTargetID = PenaltyPlayerTargetID;
                }
                
                yield return new WaitForSeconds(1f);
                AwayTeamPlayers[0].GetComponentInChildren<Animator>().ResetTrigger("goalkeeper-idle");
                AwayTeamPlayers[0].GetComponentInChildren<Animator>().ResetTrigger("run");
                if(PenaltyPlayerTargetID == 2)
                {
                    AwayTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("goalkeeper-jump-right");
                }
                else if(PenaltyPlayerTargetID == 3)
                {
                    AwayTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("goalkeeper-jump-left");
                }
                else
                {
                    AwayTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("goalkeeper-flatten");
                }

                // When the user is the away side, both keepers scale z by 0.9 instead of 0.7.
                AwayTeamPlayers[0].DefenseHitPoint = HomeGoalTransform[PenaltyPlayerTargetID].position + new Vector3(3f, 0f, 0f);
                AwayTeamPlayers[0].DefenseHitPoint = new Vector3(AwayTeamPlayers[0].DefenseHitPoint.x, AwayTeamPlayers[0].DefenseHitPoint.y, AwayTeamPlayers[0].DefenseHitPoint.z * 0.9f);
                AwayTeamPlayers[0].IsGoalkeeperSideJumping = true;
                yield return new WaitForSeconds(0.5f);
                AwayTeamPlayers[0].IsGoalkeeperSideJumping = false;
            }
            else
            {
                AwayTeamPlayers[10 - PenaltyRound].IsShootingPenalty = true;
                targets.Remove(PenaltyPlayerTargetID);
                PenaltyCPUTargetID = targets[UnityEngine.Random.Range(0, 2)];

                yield return new WaitForSeconds(1f);
                HomeTeamPlayers[0].GetComponentInChildren<Animator>().ResetTrigger("goalkeeper-idle");
                HomeTeamPlayers[0].GetComponentInChildren<Animator>().ResetTrigger("run");
                if(PenaltyCPUTargetID == 2)
                {
                    HomeTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("goalkeeper-jump-right");
                }
                else if(PenaltyCPUTargetID == 3)
                {
                    HomeTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("goalkeeper-jump-left");
                }
                else
                {
                    HomeTeamPlayers[0].GetComponentInChildren<Animator>().SetTrigger("goalkeeper-flatten");
                }
                
                HomeTeamPlayers[0].DefenseHitPoint = HomeGoalTransform[PenaltyCPUTargetID].position + new Vector3(3f, 0f, 0f);
                HomeTeamPlayers[0].DefenseHitPoint = new Vector3(HomeTeamPlayers[0].DefenseHitPoint.x, HomeTeamPlayers[0].DefenseHitPoint.y, HomeTeamPlayers[0].DefenseHitPoint.z * 0.9f);
                HomeTeamPlayers[0].IsGoalkeeperSideJumping = true;
                yield return new WaitForSeconds(0.5f);
                HomeTeamPlayers[0].IsGoalkeeperSideJumping = false;
            }
        }
        
        // Two seconds after the dive the kick is closed; an indicator that GoalScored did not turn
        // green is marked red.
        yield return new WaitForSeconds(2f);
        if(guiManager.images[PenaltyRound + 19].color != Color.green)
        {
            guiManager.images[PenaltyRound + 19].color = Color.red;
        }

        bool hasPenalty = true;
        int HomePenaltyRemain = 5;
        int AwayPenaltyRemain = 5;
        // Remaining kicks after the increment: after an even count each side has taken
        // PenaltyRound/2; after an odd count home has taken one more. Example: PenaltyRound 5
        // leaves home 2 and away 3.
        PenaltyRound++;
        
        if(PenaltyRound % 2 == 0)
        {
            HomePenaltyRemain = 5 - (PenaltyRound/2);
            AwayPenaltyRemain = 5 - (PenaltyRound/2);
        }
        else
        {
            HomePenaltyRemain = 5 - ((PenaltyRound + 1)/2);
            AwayPenaltyRemain = 5 - ((PenaltyRound - 1)/2);
        }

        int HomeScoreDiff = gameController.AwayPenaltyScore - gameController.HomePenaltyScore;
        int AwayScoreDiff = gameController.HomePenaltyScore - gameController.AwayPenaltyScore;
        
        // The shoot-out ends when either side trails by more than its remaining kicks, or after
        // ten kicks whatever the score. Example: at PenaltyRound 6 with home 0 and away 3, 2
        // remaining < 3 behind, so it ends.
        if(HomePenaltyRemain < HomeScoreDiff || AwayPenaltyRemain < AwayScoreDiff || PenaltyRound == 10)
        {
            hasPenalty = false;
        }
        
        // Every player is sent to idle and IsCelebrating is cleared before the next kick or the
        // end.
        for(int i = 0; i < HomeTeamPlayers.Length; i++)
        {
            HomeTeamPlayers[i].GetComponentInChildren<Animator>().SetTrigger("idle");
            HomeTeamPlayers[i].IsCelebrating = false;
            AwayTeamPlayers[i].GetComponentInChildren<Animator>().SetTrigger("idle");
            AwayTeamPlayers[i].IsCelebrating = false;
        }

        if(hasPenalty)
        {
            PositionPenaltyObjects();
            yield return new WaitForSeconds(2f);
            guiManager.EnablePanel(27);
            gameController.AudioSources[3].Play();
            PenaltyAuthorization = true;
        }
        else
        {
            // When the shoot-out is over, panel 28 closes and control passes to
            // GameController.EndHalf.
            guiManager.DisablePanel(28);
            StartCoroutine(gameController.EndHalf());
        }
    }

    /// <summary>
    /// Relabels the three action buttons from LastPlayerTouch rather than IsHomeBall. The user's
    /// team touching last gives attacking labels; otherwise the labels match the tackle, press and
    /// change-player meanings the handlers use while defending.
    /// </summary>
    public void UpdateTextCommandButtons()
    {
        if(LastPlayerTouch.HomePlayer == IsPlayerHome)
        {
            guiManager.labelTexts[28].text = "SHOOT";
            guiManager.labelTexts[29].text = "RUN";
            guiManager.labelTexts[30].text = "PASS";
        }
        else
        {
            guiManager.labelTexts[28].text = "TACKLE";
            guiManager.labelTexts[29].text = "PRESS";
            guiManager.labelTexts[30].text = "CHANGE";
        }
    }
    
    /// <summary>
    /// Pairs a team array index with a distance so candidate lists can be sorted and mapped back to
    /// players.
    /// </summary>
    public class playerDistance
    {
        public int playerID { get; set; }
        public float distance { get; set; }
    }

}

/*
 * Checks the selected player's actions in a live match: shooting, passing, tackling, pressing,
 * running and sprinting, penalties, and the computer winning an idle ball. Each test, as a new
 * instance, starts a match in its constructor and then drives the joystick fields and action
 * buttons with scripted commands. Results are judged by the ball's velocity and aim, the selected
 * and last-touch players, and animation triggers.
 */
using UnityEngine;
using Xunit;

public class PlayerControllerTests : SceneTest
{
    public PlayerControllerTests()
    {
        Run("click GameController.StartMatch");
    }

    [Fact]
    public void ShootWithTheBallSendsItAtTheAwayGoal()
    {
        // Turning off the kick-off first-touch pass lets the taker keep the ball for the action
        // under test.
        Home(10).PassOnFirstTouch = false;
        Run("click MatchController.ButtonShootClick", "wait 0.1");

        Vector3 velocity = BallBody.velocity;
        Assert.True(velocity.magnitude > 30f);
        // Extrapolates where the ball crosses the goal line at x 50: from x 0, z 0 at velocity
        // (40, 0, 2) it gives 0 + 2 × 50 / 40 = 2.5, inside the ±3.66 mouth.
        float zAtGoalLine = Ball.position.z + velocity.z * (50f - Ball.position.x) / velocity.x;
        Assert.InRange(zAtGoalLine, -3.66f, 3.66f);
        Assert.False(Match.IsShootPending);
    }

    [Fact]
    public void PassWithTheBallSendsItToATeammateAndSelectsHim()
    {
        Home(10).PassOnFirstTouch = false;
        // Pushing the stick left picks Home(7), who must be selected at once and receive within 2
        // s after the stick is released.
        Run("set Joystick.UltimateJoystick.horizontalAxis -1", "click MatchController.ButtonPassClick", "wait 0.04");

        Assert.Same(Home(7), Match.SelectedPlayer);
        Assert.InRange(AimError(Home(7).transform.position), 0f, 2f);
        Run("set Joystick.UltimateJoystick.horizontalAxis 0", "wait 2");
        Assert.Same(Home(7), Match.LastPlayerTouch);
    }

    [Fact]
    public void PassWithNoTeammateAlongTheStickGoesAlongTheStick()
    {
        // After 1 s the kick-off pass has reached Home(9); with no teammate to his right the ball
        // goes along the stick at 20.
        Run("wait 1", "set Joystick.UltimateJoystick.horizontalAxis 1", "click MatchController.ButtonPassClick", "wait 0.1");

        Assert.Same(Home(9), Match.LastPlayerTouch);
        Assert.Equal(new Vector3(20f, 0f, 0f), BallBody.velocity);
    }

    [Fact]
    public void PassWhileDefendingChangesTheSelectedPlayer()
    {
        Match.IsHomeBall = false;
        Run("click MatchController.ButtonPassClick");

        Assert.NotSame(Home(10), Match.SelectedPlayer);
        Assert.True(Match.SelectedPlayer.SelectedPlayer && !Home(10).SelectedPlayer);
        Assert.False(Match.IsPassPending);
    }

    [Fact]
    public void ShootWhileDefendingTacklesOnceIn3AndAHalfSeconds()
    {
        Match.IsHomeBall = false;
        Run("click MatchController.ButtonShootClick");
        // The first defending shoot press tackles at once and wins the ball back.
        Assert.Equal("tackle", Model(Home(10)).lastTrigger);
        Assert.True(Match.IsHomeBall && Match.JustTackle);
        Assert.Same(Home(10), Match.LastPlayerTouch);

        Match.IsHomeBall = false;
        Model(Home(10)).ResetTrigger("tackle");
        // A second press straight after makes no tackle, and the ball stays with the away side.
        Run("click MatchController.ButtonShootClick");
        Assert.DoesNotContain("tackle", Model(Home(10)).triggers);
        Assert.False(Match.IsHomeBall);

        // The tackle flag is cleared within 5.5 s.
        Run("wait 5.5");
        Assert.False(Match.JustTackle);
    }

    [Fact]
    public void KickOffTakerPassesOnHisFirstTouch()
    {
        // Within 0.04 s of kick-off the taker has already passed, aiming within 1° of a teammate.
        Run("wait 0.04");

        Assert.False(Home(10).PassOnFirstTouch);
        Assert.Same(Home(10), Match.LastPlayerTouch);
        Assert.Contains(Match.HomeTeamPlayers, p => p != Home(10) && AimError(p.transform.position) < 1f);
    }

    [Fact]
    public void ComputerWinsTheBallFromAnIdleUserAndCarriesItAway()
    {
        // Left idle for 4 s, the home side loses the ball, which is carried more than 5 away from
        // Home(9).
        Run("wait 4");

        Assert.False(Match.LastPlayerTouch.HomePlayer);
        Assert.True((Ball.position - Home(9).transform.position).magnitude > 5f);
    }

    [Fact]
    public void PressSendsTheClosestTeammateToTheBall()
    {
        Match.IsHomeBall = false;
        Match.LastPlayerTouch = Away(10);
        PlaceBall(new Vector3(-10f, 0.5f, 20f));
        float distance = (Home(8).transform.position - Ball.position).magnitude;

        // Pressing for 0.5 s brings Home(8) more than 2 closer to the ball and sets Home(7) at
        // (-20, 1, 8).
        Run("click MatchController.ButtonPressureClick false", "wait 0.5");
        Assert.Equal(1, Match.PressureLevel);
        Assert.True((Home(8).transform.position - Ball.position).magnitude < distance - 2f);
        Assert.Equal(new Vector3(-20f, 1f, 8f), Home(7).transform.position);

        Run("click MatchController.ButtonPressureRelease");
        Assert.Equal(0, Match.PressureLevel);
    }

    [Fact]
    public void RunMakesTheSelectedPlayerFollowTheJoystickFaster()
    {
        Home(10).PassOnFirstTouch = false;
        Run("set Joystick.UltimateJoystick.verticalAxis 1", "wait 1");

        // Home(10)'s kick-off spot, mirroring the away taker's at z -1.7.
        Vector3 start = new Vector3(0f, 1f, 1.7f);
        Vector3 moved = Home(10).transform.position - start;
        Assert.Equal(0f, moved.x, 3);
        // Running for 1 s moves the player 5 to 5.5 along z only, and turns his model to face +z.
        Assert.InRange(moved.z, 5f, 5.5f);
        Assert.Equal(new Vector3(0f, 0f, 1f), Model(Home(10)).transform.rotation * Vector3.forward);
        Assert.Same(Home(10), Match.LastPlayerTouch);

        Run("click MatchController.ButtonSpeedDribblingClick", "wait 1");
        // Sprinting covers 7.5 to 8.1 in the next second, about one and a half times the running
        // distance.
        Assert.InRange(Home(10).transform.position.z - start.z - moved.z, 7.5f, 8.1f);

        Run("click MatchController.ButtonSpeedDribblingRelease");
        Assert.False(Match.IsDribbling);
    }

    [Fact]
    public void PenaltyKickGoesAtTheChosenCornerAndTheKeeperDives()
    {
        // After init, penalty kicks are allowed once 6 s have passed.
        Run("click MatchController.PenaltyInit", "wait 6");
        Assert.True(Match.PenaltyAuthorization);

        // Button 2 is expected to give target 3, a shot over 30 aimed within 1° of home goal
        // target 3, and a keeper dive within a further second.
        Run("click MatchController.ButtonPenaltyClick 2", "wait 1");
        Assert.Equal(3, Match.PenaltyPlayerTargetID);
        Assert.True(BallBody.velocity.magnitude > 30f);
        Assert.InRange(AimError(Match.HomeGoalTransform[3].position), 0f, 1f);

        Run("wait 1");
        Assert.StartsWith("goalkeeper-", Model(Away(0)).lastTrigger);
    }
}

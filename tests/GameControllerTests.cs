/*
 * Runs whole matches through scripted commands and checks their flow: kick-off setup, goal
 * restarts, the half-time break, and the cup penalty shoot-out. Each test sets game-controller
 * fields before the start click, advances time with wait commands, then checks scores, panels,
 * flags and recorded winners.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GameControllerTests : SceneTest
{
    [Fact]
    public void StartMatchGeneratesAndNamesBothSidesThenKicksOff()
    {
        Game.CurrentHomeTeamID = 2;
        Game.CurrentAwayTeamID = 3;
        Run("click GameController.StartMatch");

        for (int i = 0; i < 11; i++)
        {
            Assert.Equal(Teams[2].TeamPlayers[i].PlayerName, Home(i).PlayerName.text);
            Assert.Equal(Teams[3].TeamPlayers[i].PlayerName, Away(i).PlayerName.text);
            Assert.NotNull(Model(Home(i)));
        }
        Assert.Equal("0 x 0", Get<UnityEngine.UI.Text>("Label0").text);
        Assert.True(Match.PlayingMatch && Shown(13) && Shown(17));
        Assert.Same(Home(10), Match.SelectedPlayer);
        Assert.Equal(0.65f, Time.timeScale);

        // Kick-off sets the time scale to 0.65, so waiting 1 advances match time by 1 × 0.65 =
        // 0.65, checked to two decimals.
        Run("wait 1");
        Assert.Equal(0.65f, Game.MatchTime, 2);
    }

    [Fact]
    public void GoalCountsAndTheOtherSideKicksOffWithTheRefereeBack()
    {
        Run("click GameController.StartMatch", "wait 0.2");
        Transform referee = Game.RefereeParent.transform;
        Vector3 refereeSpot = referee.position;
        // Moving the referee off his spot lets the goal restart be seen putting him back.
        referee.position = new Vector3(20f, 1f, 5f);

        Run("trigger Ball AwayGoal");
        Assert.Equal("1 x 0", Get<UnityEngine.UI.Text>("Label0").text);
        Assert.True(Match.IsGoalScored);

        // The goal restart places the away taker at the centre spot by 5.5 s.
        Run("wait 5.5");
        Assert.Equal(new Vector3(0f, 1f, -1.7f), Away(10).transform.position);
        Assert.True(Away(10).PassOnFirstTouch);
        Assert.Equal(refereeSpot, referee.position);

        // The goal state is gone 10 s after the goal, and the taker's first-touch pass flag is
        // cleared too.
        Run("wait 4.5");
        Assert.False(Match.IsGoalScored);
        Assert.False(Away(10).PassOnFirstTouch);
    }

    [Fact]
    public void TwoHalvesArePlayedAndTheWinnerIsRecorded()
    {
        Game.HalfDuration = 2f;
        Game.CurrentMatchID = 5;
        // With 2 s halves, 3.2 s ends the first half while Half is still 0; another 3.2 s starts
        // the second half, with the away side kicking off.
        Run("click GameController.StartMatch", "wait 3.2");
        Assert.False(Match.PlayingMatch);
        Assert.Equal(0, Game.Half);

        Run("wait 3.2");
        Assert.True(Match.PlayingMatch);
        Assert.Equal(1, Game.Half);
        Assert.Same(Away(10), Match.LastPlayerTouch);
        Game.AwayScore = 2;

        Run("wait 6.4");
        Assert.True(Shown(1) && Shown(2));
        Assert.Equal(1, Game.GetWinnerTeamID(5));
        Assert.Equal(-1, Game.GetWinnerTeamID(6));
    }

    [Fact]
    public void DrawnCupMatchGoesToPenaltiesAndADecidedShootOutEndsIt()
    {
        // Twenty-one teams put the game in cup mode, so the drawn match 63 goes to penalties
        // instead of ending.
        Game.TeamDataObjects = Enumerable.Repeat(Teams[0], 21).ToArray();
        Game.HalfDuration = 1f;
        Game.CurrentMatchID = 63;
        Run("click GameController.StartMatch", "wait 10", "wait 6");
        Assert.True(Match.IsPenaltyShooting && Match.PenaltyAuthorization);
        Assert.True(Shown(27) && !Match.PlayingMatch);

        // Goals go in only on even rounds; the expected 3-0 means the loop, which runs until panel
        // 1 shows, stops before a fourth even round.
        for (int round = 0; !Shown(1); round++)
        {
            Run("click MatchController.ButtonPenaltyClick 1", "wait 1.5");
            if (round % 2 == 0)
            {
                Run("trigger Ball HomeGoal");
            }
            Run("wait 7");
        }

        Assert.Equal(3, Game.HomePenaltyScore);
        Assert.Equal(0, Game.AwayPenaltyScore);
        Assert.False(Match.IsPenaltyShooting);
        Assert.Equal(Game.CurrentHomeTeamID, Game.GetWinnerTeamID(63));
        Assert.Equal(Color.green, GUIManager.instance.images[19].color);
        Assert.Equal(Color.red, GUIManager.instance.images[20].color);
    }

    [Fact]
    public void ShootOutStillLevelAfterTenKicksEndsWithNoWinner()
    {
        Game.CurrentMatchID = 63;
        Run("click GameController.StartMatch", "click MatchController.PenaltyInit", "wait 6");
        // Ten kicks with no goal trigger leave the shoot-out level, which still closes it with no
        // winner.
        for (int round = 0; round < 10; round++)
        {
            Run("click MatchController.ButtonPenaltyClick 1", "wait 8.5");
        }

        Assert.True(Shown(1) && !Shown(27));
        Assert.False(Match.IsPenaltyShooting);
        Assert.Equal(-1, Game.GetWinnerTeamID(63));
    }
}

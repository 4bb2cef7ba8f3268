/*
 * Covers the rest of the example's jobs, each test on a freshly built scene: panel show and hide,
 * throw-ins, corners and goal kicks, pause, context button labels, the trophy scene, the team-data
 * check, ad rotation, the link button, camera, tactics sliders, mini-map, keeper zones, post
 * sounds and the match AI's player and target queries. Set pieces and timed effects are checked
 * after wait commands long enough for their delays, and console output is compared where the code
 * only logs.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class JobTests : SceneTest
{
    [Fact]
    public void PanelsShowHideAndKeepOne()
    {
        GUIManager gui = GUIManager.instance;
        gui.EnablePanel(1);
        gui.EnablePanel(2);
        // The menu click shows panel 3 and sends "hide" to the other open panels, which stay
        // visible until their hide delay ends; only panel 3 stays in the active list.
        Run("click MenuButton.ButtonClick");
        Assert.True(Shown(3) && Shown(1));
        Assert.Equal("hide", Get<Animator>("Panel1").lastTrigger);
        Assert.Equal(new[] { 3 }, gui.activePanels);

        Run("wait 2.1");
        Assert.False(Shown(1) || Shown(2));

        gui.EnablePanel(5);
        // The argument names the panel to keep, so the active list is left with just 5.
        gui.DisableActivePanels(5);
        Assert.Equal(new[] { 5 }, gui.activePanels);
        Run("click BackButton.ButtonClick", "wait 2.1");
        Assert.True(Shown(5) && !Shown(3));
    }

    [Fact]
    public void ThrowInGoesToTheOtherSide()
    {
        Run("click GameController.StartMatch", "wait 0.1");
        // The ball leaves by the side line after the home kick-off, so the throw goes to the away
        // side.
        PlaceBall(new Vector3(-7f, 0.5f, -40f));
        Run("trigger Ball SideLine");
        Assert.False(Match.IsHomeBall);

        Run("wait 1.6");
        // The thrower stands at the exit x, 1.7 past the line at z -41.7, and Away(1) waits 7
        // inside it at z -33, with the ball held in the thrower's hands.
        Assert.Equal(new Vector3(-7f, 1f, -41.7f), Away(4).transform.position);
        Assert.Equal(new Vector3(-7f, 1f, -33f), Away(1).transform.position);
        Assert.Equal(Away(4).GoalkeeperBallParent.position, Ball.position);

        Run("wait 3.4");
        // Five seconds after the exit the ball is thrown straight along +z at 30 and the
        // out-of-play state clears.
        Assert.Equal(new Vector3(0f, 0f, 30f), BallBody.velocity);
        Assert.False(Match.IsBallExit);
    }

    [Fact]
    public void CornerAgainstTheDefendingSideOrGoalKick()
    {
        Run("click GameController.StartMatch", "wait 0.1");
        // For a ball leaving the end line at z -20 after a home touch, the test expects an away
        // corner from corner spot 1, taken by Away(1) standing one unit up and one back.
        PlaceBall(new Vector3(-50f, 0.5f, -20f));
        Run("trigger Ball HomeEndLine", "wait 1.6");
        Assert.Equal(Match.CornerTransform[1].position, Ball.position);
        Assert.Equal(Match.CornerTransform[1].position + new Vector3(0f, 1f, -1f), Away(1).transform.position);
        Assert.True(Away(1).PassOnFirstTouch && Match.IsCorner && !Match.IsHomeBall);

        Run("wait 6");
        // With an away touch last, the same end line gives the home keeper a goal kick from
        // goal-kick spot 0.
        Match.LastPlayerTouch = Away(5);
        PlaceBall(new Vector3(-50f, 0.5f, 20f));
        Run("trigger Ball HomeEndLine", "wait 1.6");
        Assert.Equal(Match.GoalkickTransform[0].position, Ball.position);
        Assert.True(Home(0).PassOnFirstTouch && !Match.IsCorner && Match.IsHomeBall);
    }

    [Fact]
    public void PauseFreezesTheMatchAndResumeRestoresIt()
    {
        Run("click GameController.StartMatch", "wait 0.1", "click MatchController.ButtonPauseClick");
        // Set after pausing, to show that pausing leaves a pending shot untouched.
        Match.IsShootPending = true;
        Vector3 ball = Ball.position;
        Assert.True(Shown(29));
        Assert.Equal(0f, Time.timeScale);
        Assert.False(Game.AudioSources[1].isPlaying);

        // Time scale 0 freezes the ball for the full 10 s wait.
        Run("wait 10");
        Assert.Equal(ball, Ball.position);
        Assert.True(Match.IsShootPending);

        // Unpausing restores the 0.65 match scale and the music, and hides the pause panel through
        // its animator.
        Run("click MatchController.ButtonUnpauseClick");
        Assert.Equal(0.65f, Time.timeScale);
        Assert.True(Game.AudioSources[1].isPlaying);
        Assert.Equal("hide", Get<Animator>("Panel29").lastTrigger);
    }

    [Fact]
    public void ButtonLabelsFollowPossession()
    {
        // Labels 28 to 30 are the action buttons, read in order.
        string[] Labels() => new[] { 28, 29, 30 }.Select(i => Get<Text>("Label" + i).text).ToArray();
        Run("click GameController.StartMatch", "wait 0.04");
        Assert.Equal(new[] { "SHOOT", "RUN", "PASS" }, Labels());

        // Placing the ball on an away player switches the buttons to their defending labels within
        // 0.04 s.
        PlaceBall(Away(5).transform.position);
        Run("wait 0.04");
        Assert.Equal(new[] { "TACKLE", "PRESS", "CHANGE" }, Labels());
    }

    [Fact]
    public void TitleSceneLiftsTheTrophyWithTheCaptain()
    {
        Game.TrophyID = 1;
        // The home team number comes from the input field, as in the debug screen.
        Run("set HomeTeamField.InputField.text 2", "click DebugController.TestTitleScene", "wait 1");
        // The captain is found by his team's captain ID and is expected on celebration spot 11.
        PlayerController captain = Home(Teams[2].PlayerCaptainID);
        Assert.Equal(Match.CelebrationTransform[11].position, captain.transform.position);
        Assert.Equal("levantar-taca-1", Model(captain).lastTrigger);
        Assert.Equal(Teams[2].TeamPlayers[0].PlayerName, Home(0).PlayerName.text);

        Run("wait 7.5");
        // After 7.5 s the trophy scene closes to panels 1 and 2 with every player deactivated.
        Assert.True(Shown(1) && Shown(2));
        Assert.All(Match.HomeTeamPlayers.Concat(Match.AwayTeamPlayers), p => Assert.False(p.gameObject.activeSelf));
    }

    [Fact]
    public void CheckDataBaseLogsInvalidCodesAndTheMode()
    {
        // Hair code 9 and skin code 8 are out of range, so exactly these two players should be
        // reported.
        Teams[1].TeamPlayers[3].PlayerHairType = 9;
        Teams[2].TeamPlayers[0].PlayerSkinColor = 8;
        string log = Output("click DebugController.CheckDataBase");
        Assert.Contains("Modo de Jogo: Pontos Corridos. Número de Times: 4", log);
        Assert.Contains("Cabelo com código (9) inválido no Jogador 3 do time 1.", log);
        Assert.Contains("Cor do Pele com código (8) inválido no Jogador 0 do time 2.", log);
        // Split yields one more piece than there are matches, so Length - 1 = 2 means exactly two
        // invalid entries.
        Assert.Equal(2, log.Split("inválido").Length - 1);

        // Twenty-one teams switch the reported mode from league to cup.
        Game.TeamDataObjects = Enumerable.Repeat(Teams[0], 21).ToArray();
        Assert.Contains("Modo de Jogo: Copa. Número de Times: 21", Output("click DebugController.CheckDataBase"));
    }

    [Fact]
    public void AdsRotateAndStopOnceRemoved()
    {
        // The wait clears the delay before the first ad can show.
        Run("wait 10.1");
        // Three calls cycle through the three ad networks in turn, each printing one line.
        string shown = Output("click AdManager.ShowAds false", "click AdManager.ShowAds false", "click AdManager.ShowAds false");
        // Carriage returns are stripped so the comparison holds with either line ending.
        Assert.Equal("AdMob interstitial shown\nUnity Ads shown\nAppLovin interstitial shown\n", shown.Replace("\r", ""));

        Get<AdManager>("AdManager").isTest = true;
        // Test mode shows no ad and prints nothing.
        Assert.Empty(Output("click AdManager.ShowAds false"));

        Get<AdManager>("AdManager").isTest = false;
        PlayerPrefs.SetInt("remove-ads", 1);
        // With the remove-ads key set to 1 the normal call prints nothing, while the forced call
        // still prints its not-loaded line.
        string removed = Output("wait 10.1", "click AdManager.ShowAds false", "click AdManager.ForceAppLovinAds");
        Assert.Equal("AppLovin not loaded", removed.Trim());
    }

    [Fact]
    public void OpenLinkOpensItsLink()
    {
        Assert.Equal("OpenURL https://play.google.com/store/apps", Output("click LinkButton.ButtonClick").Trim());
    }

    [Fact]
    public void CameraFollowsTheBallTakesFixedViewsAndHoldsTheCloseUp()
    {
        SmoothFollow camera = Game.cameraSmoothFollow;
        // The expected x, 47 - 5 = 42, is far short of the ball's 100, so the camera's x follow is
        // bounded, while z keeps 45 behind the ball: 10 - 45 = -35.
        PlaceBall(new Vector3(100f, 0.5f, 10f));
        Run("wait 5");
        Assert.Equal(47f - 5f, camera.transform.position.x, 1);
        Assert.Equal(10f - 45f, camera.transform.position.z, 1);

        // Fixed view 2 is stored at index 1 of the camera spots.
        Run("set Camera.SmoothFollow.positionID 2", "wait 0.02");
        Assert.Equal(camera.cameraTransforms[1].position, camera.transform.position);

        camera.tempPosition = new Vector3(3f, 2f, 1f);
        // An unknown view ID, 99, holds the camera at tempPosition.
        Run("set Camera.SmoothFollow.positionID 99", "wait 1");
        Assert.Equal(camera.tempPosition, camera.transform.position);
    }

    [Fact]
    public void TacticsSlidersSizeTheArrowAndMoveTheFieldPoint()
    {
        // Slider values 0.5 and 1 are expected to give an arrow 95 wide and a field point at (55,
        // 27).
        Run("set Slider0.Slider.value 0.5", "set Slider1.Slider.value 1", "wait 0.2");
        Assert.Equal(95f, Get<RectTransform>("Arrow").sizeDelta.x, 3);
        Assert.Equal(new Vector3(55f, 27f, 0f), Get<RectTransform>("FieldPoint").localPosition);
    }

    [Fact]
    public void MiniMapIconFollowsTheBallOnlyWhilePlaying()
    {
        RectTransform icon = Get<RectTransform>("MiniBall");
        Run("click GameController.StartMatch", "wait 0.1");
        // Once the match is stopped the icon must not follow the moved ball.
        Match.StopMatch();
        Vector3 stopped = icon.localPosition;
        PlaceBall(new Vector3(10f, 0.5f, 5f));
        Run("wait 0.1");
        Assert.Equal(stopped, icon.localPosition);

        Match.PlayingMatch = true;
        Run("wait 0.02");
        // While playing, ball x maps to icon x and ball z to icon y: for (10, 0.5, 5) that is
        // 16.58 - 0.9 = 15.68 and 7.8 + 4.7 = 12.5, with a fixed depth of 3.3.
        Assert.Equal(new Vector3(1.658f * 10f - 0.9f, 1.56f * 5f + 4.7f, 3.3f), icon.localPosition);
    }

    [Fact]
    public void KeeperZonesDiveOrPushUnlessHeHoldsTheBall()
    {
        Run("click GameController.StartMatch", "trigger HomeKeeperJumpRight Ball");
        Assert.Equal("goalkeeper-jump-right", Model(Home(0)).lastTrigger);
        Assert.True(Home(0).IsGoalkeeperJumping);
        // The dive lasts past 1.1 s and ends by 1.3 s.
        Run("wait 1.1");
        Assert.True(Home(0).IsGoalkeeperJumping);
        Run("wait 0.2");
        Assert.False(Home(0).IsGoalkeeperJumping);

        Run("trigger AwayKeeperPush Ball");
        // The away push zone knocks the ball out along -x at 10.
        Assert.Equal(new Vector3(-10f, 0f, 0f), BallBody.velocity);

        // Zeroing the velocity here means a zero reading at the next check shows neither zone
        // acted.
        PlaceBall(Ball.position);
        Match.IsGoalkeeperBall = true;
        Run("trigger AwayKeeperPush Ball", "trigger AwayKeeperJumpLeft Ball");
        Assert.Equal(Vector3.zero, BallBody.velocity);
        Assert.False(Away(0).IsGoalkeeperJumping);
    }

    [Fact]
    public void BallHittingThePostPlaysItsSound()
    {
        // Only the ball hitting the post plays sound 6; a player does not.
        Run("hit Post Home1");
        Assert.False(Game.AudioSources[6].isPlaying);
        Run("hit Post Ball");
        Assert.True(Game.AudioSources[6].isPlaying);
    }

    [Fact]
    public void AiQueriesPickTheRightPlayers()
    {
        // Putting every outfield player 100 from his own goal leaves only players 2 and 3 as
        // candidates.
        for (int i = 1; i < 11; i++)
        {
            Home(i).DistanceFromDefenseGoal = 100f;
        }
        Match.IsHomeBall = false;
        Match.LastPlayerTouch = Away(10);
        Away(10).DistanceFromGoal = 30f;
        Home(2).DistanceFromDefenseGoal = 33f;
        Home(3).DistanceFromDefenseGoal = 20f;
        PlaceBall(Home(2).transform.position + new Vector3(1f, 0f, 0f));
        // With the second flag false the test expects Home(3), whose 20 is the smaller goal
        // distance, though Home(2) stands 1 from the ball; with it true it expects Home(2).
        Assert.Same(Home(3), Match.ClosestPlayerFromBall(true, false));
        Assert.Same(Home(2), Match.ClosestPlayerFromBall(true, true));

        void Put(int i, float x, float distanceFromGoal, float closestOpponent)
        {
            Home(i).transform.position = new Vector3(x, 1f, 0f);
            Home(i).DistanceFromGoal = distanceFromGoal;
            Home(i).ClosestOpponent = closestOpponent;
        }
        // Each candidate gets a distinct spot, goal distance and gap to his nearest opponent;
        // Home(5), the freest at 30, is expected in neither query.
        Put(9, 0f, 50f, 1f);
        Put(5, 3f, 47f, 30f);
        Put(6, -60f, 50f, 25f);
        Put(7, 20f, 40f, 10f);
        Put(8, -20f, 90f, 20f);
        Put(10, -15f, 45f, 5f);
        Assert.Same(Home(7), Match.FreestPlayerFromOpponents(true, Home(9), false));
        Assert.Same(Home(10), Match.FreestPlayerFromOpponents(true, Home(9), true));

        Match.SelectPlayer(9);
        // A direction nearly along +x from Home(9) finds Home(5) 3 ahead, while straight back
        // along -z the selected player himself is expected.
        Assert.Same(Home(5), Match.MinorAnglePlayer(true, new Vector3(1f, 0f, 0.1f), Home(9).transform.position));
        Assert.Same(Home(9), Match.MinorAnglePlayer(true, new Vector3(0f, 0f, -1f), Home(9).transform.position));

        Vector3 from = new Vector3(30f, 1f, 0f);
        // From (30, 1, 0), an aim slightly toward -z gives away target 2, and an aim slightly
        // toward +z gives home target 3.
        Assert.Equal(Match.AwayGoalTransform[2].position, Match.MinorAngleGoalTarget(true, new Vector3(20f, 0f, -3f), from));
        Assert.Equal(Match.HomeGoalTransform[3].position, Match.MinorAngleGoalTarget(false, new Vector3(-1f, 0f, 0.04f), from));
    }
}

// The match scene, built in code as Unity would load it: every object named, and every reference
// that a script's inspector field holds set. The tests build it too.
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    public static TeamDataObject[] LoadTeams(string path)
    {
        // IncludeFields is needed because the team classes hold their data in public fields, which
        // System.Text.Json otherwise skips.
        return JsonSerializer.Deserialize<TeamDataObject[]>(File.ReadAllText(path), new JsonSerializerOptions { IncludeFields = true });
    }

    // Where two objects share a name, the active one.
    public static GameObject Find(string name)
    {
        // OrderBy on !activeInHierarchy sorts false first, so active objects lead; the sort is
        // stable, so among equals the earliest made wins; null if none has the name.
        return Engine.Objects.Where(o => o.name == name).OrderBy(o => !o.activeInHierarchy).FirstOrDefault();
    }

    static GameObject Make(string name, float x = 0f, float y = 0f, float z = 0f, Transform parent = null)
    {
        var gameObject = new GameObject(name);
        // Parenting comes first so the offsets become local: a player's BallParent sits 1 unit
        // above him.
        gameObject.transform.parent = parent;
        gameObject.transform.localPosition = new Vector3(x, y, z);
        return gameObject;
    }

    static T Add<T>(string name, float x = 0f, float y = 0f, float z = 0f) where T : Component
    {
        return Make(name, x, y, z).AddComponent<T>();
    }

    static T[] Many<T>(string name, int count) where T : Component
    {
        // Names run name0 to name(count-1): Many<Animator>("Panel", 31) gives Panel0 to Panel30.
        return Enumerable.Range(0, count).Select(i => Add<T>(name + i)).ToArray();
    }

    /// <summary>
    /// An empty object used only as a position marker.
    /// </summary>
    static Transform Spot(string name, float x, float y, float z)
    {
        return Make(name, x, y, z).transform;
    }

    static void Trigger(string name, int layer, float x, float y, float z)
    {
        // Each boundary trigger gets its own layer, 10 to 14 in Build.
        Add<Collider>(name, x, y, z).gameObject.layer = layer;
    }

    // Formation: 0 the goalkeeper on his goal line, 1-4 defenders, 5-8 midfield, 9-10 forwards.
    static PlayerController[] Team(string side, float sign)
    {
        // Each row is (x, z) for the home side; sign flips x, so Away0 stands at (48, 1, 0)
        // opposite Home0 at (-48, 1, 0).
        float[,] spots = { { -48f, 0f }, { -35f, -24f }, { -35f, -8f }, { -35f, 8f }, { -35f, 24f }, { -20f, -24f }, { -20f, -8f }, { -20f, 8f }, { -20f, 24f }, { -8f, -8f }, { -8f, 8f } };
        var players = new PlayerController[11];
        for (int i = 0; i < 11; i++)
        {
            players[i] = Add<PlayerController>(side + i, sign * spots[i, 0], 1f, spots[i, 1]);
            // Every player gets children named BallParent and PlayerName, so by name only
            // whichever of these 22 same-named objects Find returns first can be reached.
            players[i].GoalkeeperBallParent = Make("BallParent", 0f, 1f, 0f, players[i].transform).transform;
            // PlayerController.Start reads this TextMesh's characterSize, so it must be set before
            // the first Step.
            players[i].PlayerName = Make("PlayerName", 0f, 2.5f, 0f, players[i].transform).AddComponent<TextMesh>();
        }
        return players;
    }

    static void KeeperZones(GameObject placeholder, string side, float sign, PlayerController keeper)
    {
        string[] names = { "JumpRight", "JumpLeft", "Push" };
        float[,] spots = { { 1f, -3f }, { 1f, 3f }, { 2f, 0f } };
        for (int i = 0; i < 3; i++)
        {
            // Zones hang under the character placeholder, mirrored by sign: for Away, JumpRight is
            // at local (-1, 1, 3).
            var zone = Make(side + "Keeper" + names[i], sign * spots[i, 0], 1f, sign * spots[i, 1], placeholder.transform).AddComponent<GoalkeeperSideJump>();
            // Only JumpRight is a right jump and only Push adds force.
            zone.isRightJump = i == 0;
            zone.isAddForce = i == 2;
            zone.GoalkeeperAnimator = placeholder.GetComponent<Animator>();
            zone.GoalkeeperController = keeper;
        }
    }

    static Transform[] Goal(string name, float x)
    {
        // Rows are (y, z) on the goal line x; entry 0 at (1, 0), the goal centre, is what
        // PlayerController aims at as the opponent goal.
        float[,] spots = { { 1f, 0f }, { 1f, -2f }, { 1f, -3f }, { 1f, 3f }, { 1f, 2f }, { 2f, -2f }, { 2f, 0f } };
        return Enumerable.Range(0, 7).Select(i => Spot(name + i, x, spots[i, 0], spots[i, 1])).ToArray();
    }

    public static void Build(TeamDataObject[] teams)
    {
        // Reset first, so building again starts from an empty world with static state cleared.
        Engine.Reset();

        var ball = Add<BallObject>("Ball", 0f, 0.5f, 0f);
        // The Rigidbody's velocity is what Kick sets and what each Step moves the ball by.
        ball.gameObject.AddComponent<Rigidbody>();
        ball.gameObject.AddComponent<Collider>();

        Trigger("SideLine", 10, 0f, 0f, 41f);
        Trigger("HomeGoal", 11, -50f, 1f, 0f);
        Trigger("AwayGoal", 12, 50f, 1f, 0f);
        Trigger("HomeEndLine", 13, -50f, 0f, 0f);
        Trigger("AwayEndLine", 14, 50f, 0f, 0f);
        Add<TraveObject>("Post", -50f, 1f, 3.66f).gameObject.AddComponent<Collider>();

        var match = Add<MatchController>("MatchController");
        // The user plays the home side.
        match.IsPlayerHome = true;
        match.BallTransform = ball.transform;
        match.HomeTeamPlayers = Team("Home", 1f);
        match.AwayTeamPlayers = Team("Away", -1f);
        match.HomeGoalTransform = Goal("HomeGoalTarget", -50f);
        match.AwayGoalTransform = Goal("AwayGoalTarget", 50f);
        match.HomeBanchTransform = Spot("HomeBanch", -10f, 1f, -45f);
        match.AwayBanchTransform = Spot("AwayBanch", 10f, 1f, -45f);
        match.CornerTransform = new[] { Spot("Corner0", -50f, 0.5f, 41f), Spot("Corner1", -50f, 0.5f, -41f), Spot("Corner2", 50f, 0.5f, -41f), Spot("Corner3", 50f, 0.5f, 41f) };
        match.GoalkickTransform = new[] { Spot("Goalkick0", -44.5f, 0.5f, 9f), Spot("Goalkick1", -44.5f, 0.5f, -9f), Spot("Goalkick2", 44.5f, 0.5f, -9f), Spot("Goalkick3", 44.5f, 0.5f, 9f) };
        match.PenaltyShootTransform = Spot("PenaltyShoot", -39f, 0.5f, 0f);
        // Eleven celebration spots in a row from x -5 to 5 at z -20, and a twelfth raised at (0,
        // 2, -18).
        match.CelebrationTransform = Enumerable.Range(0, 12).Select(i => i < 11 ? Spot("Celebration" + i, i - 5f, 1f, -20f) : Spot("Celebration11", 0f, 2f, -18f)).ToArray();
        match.PerfiladosTransform = Enumerable.Range(0, 11).Select(i => Spot("Perfilados" + i, i - 5f, 1f, -25f)).ToArray();
        match.CelebrationScenaryObject = Make("CelebrationScenary", 0f, 0f, -20f);
        // Hidden until a celebration; StartMatch hides it again.
        match.CelebrationScenaryObject.SetActive(false);

        // Six Animator objects Character0 to Character5 fill CharactersPrefabs; 4 and 5 carry the
        // keeper zones, and all start inactive, so their zones get no Awake or Start until
        // activated.
        var placeholders = Enumerable.Range(0, 6).Select(i => Add<Animator>("Character" + i).gameObject).ToArray();
        KeeperZones(placeholders[4], "Home", 1f, match.HomeTeamPlayers[0]);
        KeeperZones(placeholders[5], "Away", -1f, match.AwayTeamPlayers[0]);
        foreach (GameObject placeholder in placeholders)
        {
            placeholder.SetActive(false);
        }

        var camera = Add<SmoothFollow>("Camera", 0f, 20f, -45f);
        camera.objectToFollow = ball.gameObject;
        camera.isActive = true;
        camera.cameraTransforms = new[] { Spot("CameraView1", 0f, 4f, -12f), Spot("CameraView2", -30f, 4f, 0f), Spot("CameraView3", 0f, 40f, -60f), Spot("CameraView4", 40f, 20f, -45f) };

        var game = Add<GameController>("GameController");
        game.TeamDataObjects = teams;
        // Home stays 0 and away is 1, matching the debug fields below; both index TeamDataObjects,
        // so the team file needs at least two teams.
        game.CurrentAwayTeamID = 1;
        // GameController plays source 1 at kick-off and source 2 at each half's end.
        game.AudioSources = Enumerable.Range(0, 7).Select(i => Add<AudioSource>("Audio" + i)).ToArray();
        game.GoalParticles = Add<ParticleSystem>("GoalParticles", 50f, 1f, 0f);
        game.cameraSmoothFollow = camera;
        game.RefereeParent = Add<RefereeController>("Referee", 0f, 1f, -10f).gameObject;
        game.CharactersPrefabs = placeholders;
        game.CharactersScale = new Vector3(1f, 1f, 1f);

        // All 31 panels start inactive.
        var panels = Many<Animator>("Panel", 31);
        foreach (Animator panel in panels)
        {
            panel.gameObject.SetActive(false);
        }
        var gui = Add<GUIManager>("GUIManager");
        gui.panelAnimators = panels;
        gui.labelTexts = Many<Text>("Label", 31);
        gui.images = Many<Image>("Image", 30);
        gui.buttons = Many<Button>("Button", 4);
        gui.sliders = new[] { Add<Slider>("Slider0"), Add<Slider>("Slider1") };

        var ads = Add<AdManager>("AdManager");
        ads.adColony_AppID = "adcolony-app";
        ads.adColony_ZoneID = "adcolony-zone";
        ads.adMobAdUnitID = "admob-interstitial";

        var debug = Add<DebugController>("DebugController");
        debug.homeTeamIDField = Add<InputField>("HomeTeamField");
        debug.homeTeamIDField.text = "0";
        debug.awayTeamIDField = Add<InputField>("AwayTeamField");
        debug.awayTeamIDField.text = "1";

        Add<UltimateJoystick>("Joystick").joystickName = "General";

        var arrow = Make("Arrow").AddComponent<RectTransform>();
        arrow.sizeDelta = new Vector2(50f, 20f);
        // The arrow and the field point both read the first slider; the field point also reads the
        // second.
        arrow.gameObject.AddComponent<ArrowSizeController>().slider = gui.sliders[0];

        var fieldPoint = Make("FieldPoint", 40f, 30f, 0f).AddComponent<RectTransform>().gameObject.AddComponent<FieldPointController>();
        fieldPoint.slider = gui.sliders[0];
        fieldPoint.sliderForward = gui.sliders[1];

        Make("MiniBall").AddComponent<RectTransform>().gameObject.AddComponent<MiniFieldObject>().TargetObjectTransform = ball.transform;

        var menuButton = Add<ButtonPanelController>("MenuButton");
        menuButton.DisablePanels = new[] { 1, 2 };
        menuButton.EnablePanels = new[] { 3 };

        var backButton = Add<ButtonPanelDisableCondition>("BackButton");
        backButton.DisablePanels = new[] { 3 };
        backButton.ActivePanelCondition = 3;

        Add<OpenLink>("LinkButton").Link = "https://play.google.com/store/apps";

        // One frame runs Awake and Start of every behaviour on an active object, so singletons
        // such as GameController.instance exist before any command.
        Engine.Step(0.02f);
    }
}

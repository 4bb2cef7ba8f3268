/*
 * Supplies the shared test base: it builds the scene from the team data, exposes the match
 * singletons and the ball, runs scripted command lines, and captures console output. Tests reach
 * the game only through these static shortcuts and through Run, which passes each line to the
 * program in order. Because everything goes through shared singletons and the console, the
 * assembly turns off parallel test runs.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from the example's scene, loaded with the shipped team data.
public abstract class SceneTest
{
    /// <summary>
    /// Field initializers run before the constructor body, so Teams is loaded before Scene.Build
    /// receives it.
    /// </summary>
    protected readonly TeamDataObject[] Teams = Scene.LoadTeams(Path.Combine(AppContext.BaseDirectory, "Teams.json"));

    protected SceneTest()
    {
        Scene.Build(Teams);
    }

    protected static MatchController Match => MatchController.instance;
    protected static GameController Game => GameController.instance;
    protected static Transform Ball => Match.BallTransform;
    protected static Rigidbody BallBody => Ball.GetComponent<Rigidbody>();
    protected static PlayerController Home(int i) => Match.HomeTeamPlayers[i];
    protected static PlayerController Away(int i) => Match.AwayTeamPlayers[i];

    /// <summary>
    /// Lines run in order, and a throwing line stops the rest.
    /// </summary>
    protected static void Run(params string[] lines) => Array.ForEach(lines, Program.Run);

    protected static T Get<T>(string name) => Scene.Find(name).GetComponent<T>();

    protected static Animator Model(Component player) => player.GetComponentInChildren<Animator>();

    protected static bool Shown(int panel) => Scene.Find("Panel" + panel).activeSelf;

    protected static void PlaceBall(Vector3 position)
    {
        Ball.position = position;
        // Zeroing the velocity keeps a moving ball from carrying on from its new spot.
        BallBody.velocity = Vector3.zero;
    }

    // The angle between the ball's flight and the way to the target.
    protected static float AimError(Vector3 target) => Vector3.Angle(BallBody.velocity, target - Ball.position);

    protected static string Output(params string[] lines)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Run(lines);
        }
        finally
        {
            // Restored in finally so a failing command cannot leave later tests writing into this
            // buffer.
            Console.SetOut(console);
        }
        return output.ToString();
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DranoVel;
using Services;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game as example/ does, on a fresh save folder, with a fixed seed and a ready rewarded ad.
/// </summary>
public abstract class GameTest
{
    protected const float Hop = 33 / 60f;

    protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "stairs-tests", Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        StartProgram();
        UnityEngine.Random.InitState(1);
        AdNetwork.SetRewardedReady(true);
    }

    protected static MainScene Scene => MainScene.Last;

    protected static GameManager Game => GameManager.Instance;

    protected static PlayerController Ball => PlayerController.Instance;

    protected static int Hearts => Scene.Hearts.Count(h => h.transform.GetChild(0).gameObject.activeSelf);

    /// <summary>
    /// Loads Main; setup may change the scene's serialized fields before its first frame.
    /// </summary>
    protected static void Load(Action setup = null)
    {
        Host.LoadScene("Main");
        setup?.Invoke();
        Host.Frame();
    }

    /// <summary>
    /// Plays on stairs with no obstacles and no items, so that only what a test places meets the ball.
    /// </summary>
    protected static void PlayClear(Action setup = null)
    {
        Load(() =>
        {
            Set(Game, "minObstacleNumber", 0);
            Set(Game, "maxObstacleNumber", 0);
            Set(Game, "itemData", new ItemData[0]);
            setup?.Invoke();
        });
        Type("click PlayBtn");
        foreach (var go in Host.Objects.Where(o => o.activeSelf && (o.GetComponent<ItemController>() != null || o.GetComponent<ObstacleController>() != null)))
        {
            go.transform.SetParent(null);
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Plays on clear stairs until the ball falls, skips the revive where one is offered, and waits for the
    /// game-over buttons.
    /// </summary>
    protected static void PlayToGameOver(Action setup = null)
    {
        PlayClear(setup);
        SteerOff();
        Host.Run(1);
        Type("click SkipBtn");
        Host.Run(0.6f);
    }

    /// <summary>
    /// Ends the program and starts it again on the same save folder.
    /// </summary>
    protected void NewRun()
    {
        StartProgram();
        Load();
    }

    /// <summary>
    /// What a program start leaves: a fresh engine on this test's save folder, no restart pending.
    /// </summary>
    private void StartProgram()
    {
        Host.Reset();
        Host.SetPersistentDataPath(SaveFolder);
        GameManager.isRestart = false;
        MainScene.Register();
    }

    /// <summary>
    /// One typed command, as example/ takes it.
    /// </summary>
    protected static void Type(string line)
    {
        Program.Run(line.Split(' '));
    }

    protected static List<StairController> Stairs()
    {
        return Host.Objects.Select(o => o.GetComponent<StairController>()).Where(s => s != null && s.gameObject.activeSelf).OrderBy(s => s.transform.position.z).ToList();
    }

    /// <summary>
    /// The nth stair ahead of the ball; 1 is the one it lands on next.
    /// </summary>
    protected static Transform StairAhead(int n)
    {
        return Stairs().Where(s => s.transform.position.z > Ball.transform.position.z + 0.1f).ElementAt(n - 1).transform;
    }

    /// <summary>
    /// The local position of a slot of a stair's top face: 0 the centre, -1 and 1 the middle lanes, -2 and 2 the corners.
    /// </summary>
    protected static Vector3 Slot(float lane, float lift = 0)
    {
        return new Vector3(lane, 0.5f + lift, 0);
    }

    protected static IEnumerable<T> Active<T>() where T : Component
    {
        return Host.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null);
    }

    /// <summary>
    /// Steers the ball off the stairs, and runs until it has found no stair under it at a landing.
    /// </summary>
    protected static void SteerOff()
    {
        Type("press 0.5");
        Type("drag 1 0.6");
        Type("release");
        RunUntil(() => Ball.PlayerState == PlayerState.Die);
    }

    protected static void RunUntil(Func<bool> done)
    {
        for (int i = 0; i < 600 && !done(); i++)
        {
            Host.Frame();
        }
        Assert.True(done());
    }

    protected static AudioSource Music => SoundManager.Instance.GetComponentsInChildren<AudioSource>()[0];

    protected static AudioSource Sounds => SoundManager.Instance.GetComponentsInChildren<AudioSource>()[1];

    protected static void Set(object target, string field, object value)
    {
        Field(target, field).SetValue(target, value);
    }

    protected static T Get<T>(object target, string field)
    {
        return (T)Field(target, field).GetValue(target);
    }

    private static FieldInfo Field(object target, string field)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        return target.GetType().GetField(field, flags);
    }
}

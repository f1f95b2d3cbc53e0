// The host's part: starts the engine's stand-in on the Main scene and feeds it a player's typed commands, one a
// line, printing a status line after each.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BeltezaGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    private const string Usage = "commands: wait S | click NAME | press X | drag X S | release | seed N";

    /// <summary>
    /// A fraction of the screen width, from 0 at the left to 1 at the right. It starts mid-screen,
    /// and drag moves from its current value.
    /// </summary>
    private static float fingerX = 0.5f;

    public static void Main(string[] args)
    {
        Host.SetPersistentDataPath(Path.Combine(AppContext.BaseDirectory, "save"));
        if (args.Length > 0)
        {
            // An optional first argument seeds the random generator before the scene is built. A
            // non-number throws here, outside the loop's catch.
            UnityEngine.Random.InitState(int.Parse(args[0]));
        }
        // Subscribed before the scene loads, so the first state changes are printed too.
        GameManager.GameStateChanged += state => Console.WriteLine(Time.time.ToString("0.00") + "s GameState " + state);
        PlayerController.PlayerStateChanged += state => Console.WriteLine(Time.time.ToString("0.00") + "s PlayerState " + state);

        MainScene.Register();
        Host.LoadScene("Main");
        // The first frame is shown before the player can touch anything.
        Host.Frame();
        Console.WriteLine(Usage);
        Console.WriteLine(Status());

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Only spaces split words. Empty lines are skipped without a status line.
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            try
            {
                // A missing word gives IndexOutOfRangeException, and a bad number gives
                // FormatException or OverflowException. Each of these prints the usage, and the
                // status line follows either way.
                Run(words);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException)
            {
                Console.WriteLine(Usage);
            }
            Console.WriteLine(Status());
        }
    }

    private static float Number(string word)
    {
        // Invariant culture, so 0.5 parses the same in every locale.
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    public static void Run(string[] words)
    {
        switch (words[0])
        {
            case "wait":
                Host.Run(Number(words[1]));
                break;
            case "click":
                Click(words[1]);
                break;
            case "press":
                MoveFinger(Number(words[1]));
                // Holds the mouse at the new position; no frame runs until the next wait or drag.
                Host.MouseHeld = true;
                break;
            case "drag":
                float from = fingerX;
                // Frames for S seconds at the current step: with deltaTime 0.02, drag 1 0.5 takes
                // 25 frames, and never fewer than 1. Frame i moves the finger i/frames of the way,
                // so the last frame lands exactly on X.
                int frames = Math.Max(1, (int)Math.Round(Number(words[2]) / Time.deltaTime));
                for (int i = 1; i <= frames; i++)
                {
                    MoveFinger(from + (Number(words[1]) - from) * i / frames);
                    Host.Frame();
                }
                break;
            case "release":
                Host.MouseHeld = false;
                break;
            case "seed":
                UnityEngine.Random.InitState(int.Parse(words[1]));
                break;
            default:
                Console.WriteLine(Usage);
                break;
        }
    }

    /// <summary>
    /// A press of the shown, interactable button wired to the UIManager method name: the button's sound, then the
    /// method with the button's argument.
    /// </summary>
    private static void Click(string name)
    {
        // Buttons are found by the UIManager method they call, not by their object names, so click
        // ToggleSound covers both sound buttons.
        var wired = MainScene.Last.Buttons.Where(b => b.Method == name).ToArray();
        if (UIManager.Instance == null || wired.Length == 0)
        {
            Console.WriteLine("no button " + name + " here");
            return;
        }
        // A button without a Button component counts as pressable whenever it is active in the
        // hierarchy.
        var pressable = wired.Where(b => b.Button.activeInHierarchy
            && (b.Button.GetComponent<Button>() == null || b.Button.GetComponent<Button>().interactable)).ToArray();
        if (pressable.Length == 0)
        {
            Console.WriteLine(name + " can't be pressed now");
            return;
        }
        // The sound plays before the method runs, as a real press does.
        UIManager.Instance.PlayButtonSound();
        try
        {
            // Uses the first pressable button's arguments. GetMethod finds the public UIManager
            // method by its exact name.
            typeof(UIManager).GetMethod(name).Invoke(UIManager.Instance, pressable[0].Args);
        }
        catch (TargetInvocationException e)
        {
            // As in the engine, a handler's exception is logged and the game goes on.
            Debug.LogError(e.InnerException);
        }
    }

    private static void MoveFinger(float x)
    {
        fingerX = x;
        // The y is fixed at mid-height. On a screen 800 wide, x 0.25 puts the pointer at 200.
        Host.MousePosition = new Vector3(x * Screen.width, Screen.height / 2f, 0);
    }

    public static string Status()
    {
        string status = Time.time.ToString("0.00") + "s scene=" + SceneManager.GetActiveScene().name;
        var scene = MainScene.Last;
        // Before the Main scene and its managers exist, only the time and the scene name are
        // shown.
        if (GameManager.Instance == null || scene == null)
        {
            return status;
        }
        // Panels are listed in this fixed order, each one only while it is active in the
        // hierarchy.
        var panels = new[] { scene.GameplayUI, scene.ReviveUI, scene.GameOverUI, scene.RewardPanel }.Where(p => p.activeInHierarchy).Select(p => p.name);
        var visible = new[] { scene.PlayBtn, scene.RestartBtn, scene.ShareBtn, scene.FreeCoinsBtn, scene.DailyRewardBtn.gameObject, scene.GameNameTxt, scene.BestScoreTxt.gameObject }
            .Where(b => b.activeInHierarchy).Select(b => b.name);
        return status
            + " game=" + GameManager.Instance.GameState
            + " player=" + PlayerController.Instance.PlayerState
            + " score=" + ScoreManager.Instance.Score
            + " best=" + ScoreManager.Instance.BestScore
            + " coins=" + CoinManager.Instance.Coins
            + " hearts=" + scene.Hearts.Count(h => h.transform.GetChild(0).gameObject.activeSelf)
            + " panels=" + string.Join(",", panels)
            + " shown=" + string.Join(",", visible)
            + " daily=\"" + scene.DailyRewardTxt.text + "\""
            + " sound=" + (SoundManager.Instance.IsMuted() ? "off" : "on")
            + " music=" + (SoundManager.Instance.IsMusicOff() ? "off" : "on")
            + " x=" + PlayerController.Instance.transform.position.x.ToString("0.00");
    }
}

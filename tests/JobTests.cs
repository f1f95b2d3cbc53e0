/*
 * Drives the game as a player would and checks what is seen and heard: the title screen, hopping
 * and scoring, steering, obstacles and hearts, coins, magnets, mystery boxes, revive, game over,
 * sharing, rewards, ads and settings. Each test starts the scene with the helpers inherited from
 * GameTest. It then alternates input, given as text commands to Type, with timed runs of Host
 * measured mostly in multiples of Hop, and asserts on the managers' singletons and the objects in
 * Scene. Every assertion is timed to a point in the hop cycle, so changing a delay or the hop
 * length moves the moment at which state is read.
 */
using System.IO;
using System.Linq;
using BeltezaGames;
using DranoVel;
using Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// One short test a job of the game, driven as a player would drive example/.
/// </summary>
public class JobTests : GameTest
{
    [Fact]
    public void LaunchShowsTheTitleAndLaysStairsInTheCharactersLook()
    {
        Load();
        var character = CharacterManager.Instance.characters[0];
        var water = Active<WaterPlaneGenerator>().Single().GetComponent<MeshFilter>().mesh;
        // The vertex array is taken before the frame runs, so the last assertion shows that the
        // water surface changes within a single title-screen frame.
        var waves = water.vertices;
        Host.Frame();

        Assert.Equal(GameState.Prepare, Game.GameState);
        // Shown reports only the visible objects out of seven fixed ones, in a fixed order, so
        // this also proves that none of the other five is visible.
        Assert.Equal(new[] { "PlayBtn", "GameNameTxt" }, Shown());
        var stairs = Stairs();
        // Stair i stands at (0, i, 3i), one unit up and three forward each time, all in the centre
        // lane. For example, stair 15 is at (0, 15, 45).
        Assert.Equal(Enumerable.Range(1, 15).Select(i => new Vector3(0, i, 3 * i)), stairs.Select(s => s.transform.position));
        // None of the first five stairs carries an item.
        Assert.All(stairs.Take(5), s => Assert.Empty(s.GetComponentsInChildren<ItemController>()));
        // Both the stair mesh and the ball mesh come from the first entry of
        // CharacterManager.characters, so the whole track takes that character's look.
        Assert.All(stairs, s => Assert.Same(character.GetComponent<CharacterInfo>().stairMesh, s.GetComponent<MeshFilter>().mesh));
        Assert.Same(character.GetComponent<MeshFilter>().sharedMesh, Ball.GetComponent<MeshFilter>().mesh);
        Assert.NotEqual(waves, water.vertices);
    }

    [Fact]
    public void PlayHopsStairToStairScoringEachPlainHop()
    {
        PlayClear();
        Type("click SkipBtn");
        Assert.Equal(GameState.Playing, Game.GameState);
        Assert.Equal(3, Hearts);
        // Half a hop in, the ball is above y 4, higher than where it lands (y 2), and no music has
        // started yet.
        Host.Run(Hop / 2);
        Assert.True(Ball.transform.position.y > 4);
        Assert.Empty(Music.Played);

        Host.Run(Hop / 2);
        // After one full hop the ball rests one unit above stair 1 at (0, 1, 3). The background
        // music starts only with this first landing.
        Assert.Equal(new Vector3(0, 2, 3), Ball.transform.position);
        Assert.Equal(SoundManager.Instance.background, Music.Played.Single());
        // Two more hops make three landings, and each one adds one point and one scored sound.
        Host.Run(Hop * 2);
        Assert.Equal(3, ScoreManager.Instance.Score);
        Assert.Equal(3, Sounds.Played.Count(c => c == SoundManager.Instance.scored));
        // Passed stairs fade out instead of simply disappearing.
        Assert.NotEmpty(Active<FadingStairController>());
    }

    [Fact]
    public void DraggingMovesTheBallSideways()
    {
        PlayClear();
        Type("press 0.5");
        // A drag to a value larger than the press point moves the ball right past x 0.5. A smaller
        // value moves it back below 0.5.
        Type("drag 0.7 0.2");
        Assert.True(Ball.transform.position.x > 0.5f);
        Type("drag 0.4 0.2");
        Assert.True(Ball.transform.position.x < 0.5f);
    }

    [Fact]
    public void AnObstacleCostsALifeAndTheFlashingBallTakesNoFurtherHit()
    {
        PlayClear();
        // Two obstacles sit in the middle slot of the next two stairs. Running 1.2 hops reaches
        // only the first of them.
        Game.CreateObstacle(Slot(0), StairAhead(1));
        Game.CreateObstacle(Slot(0), StairAhead(2));
        Host.Run(Hop * 1.2f);

        Assert.Equal(2, Hearts);
        Assert.Single(Active<ObstacleController>());
        // After a hit the ball flashes, so at any moment its colour is either white or black.
        Assert.Contains(Ball.GetComponent<Renderer>().material.color, new[] { Color.white, Color.black });
        // The next hop lands on the second obstacle while the ball is still flashing: no heart is
        // lost and the ball stays alive.
        Host.Run(Hop);
        Assert.Equal(2, Hearts);
        Assert.Equal(PlayerState.Living, Ball.PlayerState);
    }

    [Fact]
    public void LosingTheLastLifeTakesTheScreenshotHidesAndKillsTheBall()
    {
        PlayClear();
        // ToList fixes all three target stairs before any obstacle is placed.
        foreach (var stair in new[] { 1, 5, 9 }.Select(StairAhead).ToList())
        {
            // These obstacles are four stairs apart, unlike the adjacent pair in the test above,
            // so each of the three hits costs a heart.
            Game.CreateObstacle(Slot(0), stair);
        }
        // Nine hops reach the third obstacle, and the extra 0.05 s runs just past that landing.
        Host.Run(Hop * 9 + 0.05f);

        Assert.Equal(PlayerState.Die, Ball.PlayerState);
        Assert.Equal(0, Hearts);
        // The screenshot file is written at the moment of death.
        Assert.True(File.Exists(ShareManager.Instance.ScreenshotPath));
        Assert.False(Ball.GetComponent<MeshRenderer>().enabled);
    }

    [Fact]
    public void LandingWithNoStairPlaysTheFallSoundAndTheBallDrops()
    {
        PlayClear();
        SteerOff();
        float y = Ball.transform.position.y;
        // Half a second after steering off is enough to land on nothing, play the fall sound and
        // die.
        Host.Run(0.5f);

        Assert.Equal(PlayerState.Die, Ball.PlayerState);
        Assert.Contains(SoundManager.Instance.fall, Sounds.Played);
        // The ball keeps falling and ends up more than one unit below its height at steer-off.
        Assert.True(Ball.transform.position.y < y - 1);
    }

    [Fact]
    public void ReviveOffersTheAdOnceAndPlayGoesOnFromTheLastStair()
    {
        PlayClear();
        SteerOff();
        Host.Run(1);
        Assert.Equal(GameState.Revive, Game.GameState);
        Assert.True(Scene.ReviveUI.activeSelf);
        // One second after the miss, the game is waiting in Revive with the countdown image partly
        // drained, between 1% and 99% full.
        Assert.InRange(Scene.ReviveCoverImg.fillAmount, 0.01f, 0.99f);

        // Reviving puts the ball back at x 0 with one heart left.
        Type("click ReviveBtn");
        Assert.Equal(GameState.Playing, Game.GameState);
        Assert.Equal(0, Ball.transform.position.x);
        Assert.Equal(1, Hearts);
        // A second miss goes straight to GameOver without a Revive screen, so revive is offered
        // only once per run.
        SteerOff();
        Assert.Equal(GameState.GameOver, Game.GameState);
    }

    [Fact]
    public void TheReviveCountdownEndsInGameOverAndSoDoesSkip()
    {
        PlayClear();
        SteerOff();
        // Half a second to fall, plus the full wait time, ends the countdown without any input.
        Host.Run(0.5f + Game.ReviveWaitTime);
        Assert.Equal(GameState.GameOver, Game.GameState);
        Assert.False(Scene.ReviveUI.activeSelf);

        // A fresh scene lets the second half check the Skip button on its own.
        Load();
        SteerOff();
        Host.Run(1);
        Type("click SkipBtn");
        Assert.Equal(GameState.GameOver, Game.GameState);
        Assert.False(Scene.ReviveUI.activeSelf);
    }

    [Fact]
    public void GameOverShowsTheBestScoreAndScreenshotAndKeepsTheBest()
    {
        // With no rewarded ad ready, the miss leads directly to GameOver, as the next assertion
        // confirms.
        AdNetwork.SetRewardedReady(false);
        PlayClear();
        Host.Run(Hop * 3);
        SteerOff();
        Assert.Equal(GameState.GameOver, Game.GameState);
        // The half second lets the game-over screen appear before its text and buttons are read.
        Host.Run(0.5f);

        Assert.Equal("BEST: 4", Scene.BestScoreTxt.text);
        // The order of this array follows the fixed list inside Shown, not the order of the screen
        // layout.
        Assert.Equal(new[] { "RestartBtn", "ShareBtn", "DailyRewardBtn", "BestScoreTxt" }, Shown());
        // The share image is a screenshot as wide as the screen.
        Assert.Equal(Screen.width, Scene.ShareImage.texture.width);
        NewRun();
        // The best score of 4 survives NewRun.
        Assert.Equal(4, ScoreManager.Instance.BestScore);
    }

    [Fact]
    public void RestartReloadsTheSceneAndPlaysAtOnce()
    {
        AdNetwork.SetRewardedReady(false);
        PlayClear();
        SteerOff();
        Host.Run(0.6f);
        // Keeping the old Game lets NotSame prove that the restart rebuilt the scene.
        var oldGame = Game;
        Type("click RestartBtn");
        Host.Run(0.6f);

        Assert.NotSame(oldGame, Game);
        // After a restart, play begins at once, with no title screen.
        Assert.Equal(GameState.Playing, Game.GameState);
        Assert.True(Scene.GameplayUI.activeSelf && !Scene.GameOverUI.activeSelf);
    }

    [Fact]
    public void ACoinIsCollectedAndKeptAcrossRuns()
    {
        PlayClear();
        Game.CreateCoin(Slot(0), StairAhead(1));
        // One hop plus a little lands on stair 1 and collects the coin in the centre slot.
        Host.Run(Hop + 0.05f);

        Assert.Equal(1, CoinManager.Instance.Coins);
        Assert.Contains(Active<ParticleSystem>(), p => p.name.StartsWith("coin"));
        // The coin counter text updates slightly after collection, so it is read 0.1 s later.
        Host.Run(0.1f);
        Assert.Equal("1", Scene.CoinsTxt.text);
        NewRun();
        // The coin total survives NewRun.
        Assert.Equal(1, CoinManager.Instance.Coins);
    }

    [Fact]
    public void ConsecutiveBonusScoresRiseAndAPlainHopResetsTheStreak()
    {
        PlayClear();
        for (int i = 1; i <= 3; i++)
        {
            Game.CreateBonusScore(Slot(0), StairAhead(i));
        }
        // Host.Run sits inside Select, and ToList forces the five hops to run in order, with one
        // score sample after each. The expected gains are +3, +3, +4, then 0 and +1 once the bonus
        // stairs are behind.
        var scores = Enumerable.Range(0, 5).Select(_ => { Host.Run(Hop); return ScoreManager.Instance.Score; }).ToList();

        Assert.Equal(new[] { 3, 6, 10, 10, 11 }, scores);
        Load();
        Type("click PlayBtn");
        Game.CreateBonusScore(Slot(0), StairAhead(1));
        // In a fresh scene a single bonus shows floating text "+2". By 0.2 s after landing, that
        // text has risen above y 3 and its alpha has dropped below 1.
        Host.Run(Hop + 0.2f);
        var text = Active<TextMesh>().Single();
        Assert.Equal("+2", text.text);
        Assert.True(text.transform.position.y > 3 && text.GetComponent<Renderer>().material.color.a < 1);
    }

    [Fact]
    public void AHeartGivesALifeButNeverMoreThanThree()
    {
        PlayClear();
        Game.CreateObstacle(Slot(0), StairAhead(1));
        Game.CreateHeart(Slot(0, 0.2f), StairAhead(2));
        Game.CreateHeart(Slot(0, 0.2f), StairAhead(3));
        // The obstacle on stair 1 costs a heart (3 to 2). The heart on stair 2 restores it (3).
        // The heart on stair 3 is still consumed, but lives stay capped at 3.
        Host.Run(Hop + 0.05f);
        Assert.Equal(2, Hearts);
        Host.Run(Hop);
        Assert.Equal(3, Hearts);
        Host.Run(Hop);
        Assert.Equal(3, Hearts);
        Assert.DoesNotContain(Active<ItemController>(), i => i.ItemType == ItemType.Heart);
    }

    [Fact]
    public void AMagnetPullsCoinsAheadAndItsImageHidesWhenTheBallDies()
    {
        PlayClear();
        Game.CreateMagnet(Slot(0, 0.2f), StairAhead(1));
        Game.CreateCoin(Slot(-2), StairAhead(3));
        Game.CreateCoin(Slot(2), StairAhead(8));
        // The magnet is taken on stair 1. Half a hop later exactly one of the two off-centre
        // coins, at slots -2 and 2, has been pulled in and collected.
        Host.Run(Hop + 0.5f);

        Assert.True(Ball.IsOnMagnetMode);
        // The magnet timer image is visible and already draining below full.
        Assert.True(Scene.MagnetTimeImg.gameObject.activeSelf && Scene.MagnetTimeImg.fillAmount < 1);
        Assert.Equal(1, CoinManager.Instance.Coins);
        SteerOff();
        // One frame after the death, the magnet timer image is hidden.
        Host.Frame();
        Assert.False(Scene.MagnetTimeImg.gameObject.activeSelf);
    }

    [Fact]
    public void AMysteryBoxRunsTheEventItDraws()
    {
        // The only event listed has frequency 1, so every box draws Destroy_All_Obstacles. The
        // list is set through the callback passed to PlayClear.
        PlayClear(() => Set(Game, "mysteryBoxEventData", new[] { new EventData { eventType = MysteryBoxEventType.Destroy_All_Obstacles, frequency = 1 } }));
        Game.CreateMysteryBox(Slot(0, 0.2f), StairAhead(1));
        Game.CreateObstacle(Slot(2), StairAhead(2));
        Game.CreateObstacle(Slot(-2), StairAhead(4));
        Host.Run(Hop + 0.5f);

        Assert.Empty(Active<ObstacleController>());
        // Opening the box plays the item sound, and both obstacles ahead are gone.
        Assert.Contains(SoundManager.Instance.item, Sounds.Played);
    }

    [Fact]
    public void DifficultyRisesWithTheScore()
    {
        // With a cap of 3 and a score of 450, one hop later obstacleNumber has reached the cap and
        // movingPoints has dropped to 28.
        PlayClear(() => Set(Game, "maxObstacleNumber", 3));
        ScoreManager.Instance.AddScore(450);
        Host.Run(Hop);

        Assert.Equal(3, Get<int>(Game, "obstacleNumber"));
        Assert.Equal(28, Get<int>(Ball, "movingPoints"));
        Host.Run(Hop * 6);
        // Six hops later, at least one stair stands off the centre line.
        Assert.Contains(Stairs(), s => s.transform.position.x != 0);
    }

    [Fact]
    public void PassedStairsAreRecycledAndNewOnesLaidAhead()
    {
        PlayClear();
        // Thirty hops on a clear track, with no obstacles.
        Host.Run(Hop * 30);

        Assert.Equal(PlayerState.Living, Ball.PlayerState);
        // The ball rests one unit above stair 30, which stands at (0, 30, 90).
        Assert.Equal(new Vector3(0, 31, 90), Ball.transform.position);
        Assert.Equal(15, Stairs().Count);
        // The newest stair is at z 129, which is stair 43 (3 × 43). So the fifteen stairs held are
        // 29 to 43: passed stairs are reused and laid ahead.
        Assert.Equal(45 + 90 - 6, Stairs().Last().transform.position.z);
    }

    [Fact]
    public void TheWaterFadesFromColourToColourWhilePlaying()
    {
        Load();
        var colour = Scene.WaterMaterial.color;
        Host.Run(1);
        // On the title screen the water colour stays put. Once play starts, it changes within a
        // second.
        Assert.Equal(colour, Scene.WaterMaterial.color);
        Type("click PlayBtn");
        Host.Run(1);
        Assert.NotEqual(colour, Scene.WaterMaterial.color);
    }

    [Fact]
    public void SettingsSwapTheButtonGroupsAndTheSwitchesAreKept()
    {
        Load();
        Type("click SettingBtn");
        // The service buttons and the setting buttons swap by playing opposite show and hide
        // animator states.
        Assert.Equal(("ServicesBtns_Hide", "SettingBtns_Show"), (Scene.ServicesAnim.State, Scene.SettingAnim.State));
        Type("click BackBtn");
        Assert.Equal(("ServicesBtns_Show", "SettingBtns_Hide"), (Scene.ServicesAnim.State, Scene.SettingAnim.State));

        Type("click ToggleSound");
        Type("click ToggleMusic");
        Host.Frame();
        // Both toggles mute their audio sources and hide their "on" buttons. The mute state
        // survives NewRun, and a further click turns the sound back on.
        Assert.True(Sounds.mute && Music.mute);
        Assert.False(Scene.SoundOnBtn.activeSelf || Scene.MusicOnBtn.activeSelf);
        NewRun();
        Assert.True(SoundManager.Instance.IsMuted() && SoundManager.Instance.IsMusicOff() && Sounds.mute && Music.mute);
        Type("click ToggleSound");
        Assert.False(Sounds.mute);
    }

    [Fact]
    public void ShareRateAndFacebookHandOnTheScreenshotAndTheStorePage()
    {
        PlayToGameOver();
        Type("click ShareBtn");
        // The share sheet receives the screenshot file and a text that contains the store URL.
        Assert.Equal(ShareManager.Instance.ScreenshotPath, ShareSheet.LastFile);
        Assert.Contains(ShareManager.Instance.AppUrl, ShareSheet.LastText);

        Type("click RateAppBtn");
        Assert.Equal(ShareManager.Instance.AppUrl, Host.LastOpenedUrl);
        Type("click FacebookBtn");
        // The Facebook button opens the sharer page with the store URL, percent-encoded by
        // Uri.EscapeDataString, as its u parameter.
        Assert.Equal("https://www.facebook.com/sharer/sharer.php?u=" + System.Uri.EscapeDataString(ShareManager.Instance.AppUrl), Host.LastOpenedUrl);
    }

    [Fact]
    public void TheDailyRewardGivesCoinsAndStartsTheCountdown()
    {
        PlayToGameOver();
        // "Grap" is the label shown while a reward can be claimed. Any other text means the
        // countdown is running.
        Assert.Equal("Grap", Scene.DailyRewardTxt.text);
        Type("click DailyRewardBtn");
        Host.Run(0.6f);
        Type("click DailyRewardBtn");
        Host.Run(0.6f);

        int coins = CoinManager.Instance.Coins;
        // The reward is between 20 and 100 coins and appears as "+N". The countdown then reads
        // 23:59 plus seconds, and the button is disabled.
        Assert.InRange(coins, 20, 100);
        Assert.Equal("+" + coins, Scene.RewardTxt.text);
        Assert.Matches("^23:59:[0-9]+$", Scene.DailyRewardTxt.text);
        Assert.False(Scene.DailyRewardBtn.interactable);
    }

    [Fact]
    public void FreeCoinsHideTheButtonAndTheRewardedAdGivesCoins()
    {
        PlayToGameOver();
        int shown = AdNetwork.RewardedShown;
        Type("click FreeCoinsBtn");
        Assert.False(Scene.FreeCoinsBtn.activeSelf);
        // The counter is read before the click, so exactly one rewarded ad shows per click.
        Assert.Equal(shown + 1, AdNetwork.RewardedShown);
        Host.Run(0.6f);
        // Once the ad completes, 50 coins are added and the reward panel opens.
        Assert.Equal(50, CoinManager.Instance.Coins);
        Assert.True(Scene.RewardPanel.activeSelf);
    }

    [Fact]
    public void AnInterstitialShowsOnTheConfiguredGameOverCount()
    {
        AdNetwork.SetRewardedReady(false);
        int shown = AdNetwork.InterstitialsShown;
        PlayClear();
        SteerOff();
        Host.Run(1.5f);
        // The first game over shows no interstitial, even 1.5 s later.
        Assert.Equal(shown, AdNetwork.InterstitialsShown);

        Type("click RestartBtn");
        Host.Run(0.6f);
        SteerOff();
        Host.Run(0.5f);
        Assert.Equal(shown, AdNetwork.InterstitialsShown);
        Host.Run(0.5f);
        // The second game over shows no interstitial at 0.5 s but shows one by 1 s.
        Assert.Equal(shown + 1, AdNetwork.InterstitialsShown);
    }

    [Fact]
    public void TheCharacterButtonLoadsTheCharacterScene()
    {
        Load();
        Type("click CharacterBtn");
        Host.Run(0.4f);
        // The Character scene loads after a delay: the active scene is still Main at 0.4 s and is
        // Character by 0.6 s.
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Host.Run(0.2f);
        Assert.Equal("Character", SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Returns the names of the active objects from a fixed list, in list order. activeInHierarchy
    /// counts an object inside a hidden panel as hidden.
    /// </summary>
    private static string[] Shown()
    {
        return new[] { Scene.PlayBtn, Scene.RestartBtn, Scene.ShareBtn, Scene.FreeCoinsBtn, Scene.DailyRewardBtn.gameObject, Scene.GameNameTxt, Scene.BestScoreTxt.gameObject }
            .Where(b => b.activeInHierarchy).Select(b => b.name).ToArray();
    }
}

/*
 * Pins the numeric rules behind play: which item types new stairs carry at a given score, the
 * score thresholds for obstacles per stair, ball speed and sliding stairs, what each mystery box
 * event does to the stairs ahead, the easing curves, and what survives a restart, reload or new
 * run. Tests usually replace a private field of Game through Set before play, move the score with
 * ScoreTo, lay stairs with NewStairs, and then read private fields with Get or inspect the
 * children of stairs. Theories probe each threshold just below it, at it and well past it.
 */
using System;
using System.Linq;
using BeltezaGames;
using DranoVel;
using Services;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the jobs rest on: what new stairs carry, how difficulty follows the score, what a mystery box does,
/// and what is kept across reloads and runs.
/// </summary>
public class RuleTests : GameTest
{
    [Fact]
    public void ItemTypesUnlockByScoreAndTheFirstPassingEntryWins()
    {
        // Heart is listed first but needs 50 points, while Coin needs none. Both have frequency 1.
        Load(() => Set(Game, "itemData", new[] { Item(ItemType.Heart, 1, 50), Item(ItemType.Coin, 1, 0) }));
        Host.Run(0.2f);
        // Stairs after the first five carry Coin plus a Bonus_Score that is not in itemData. Items
        // sorts by enum value, so the expected arrays follow ItemType's order.
        Assert.All(Stairs().Skip(5), s => Assert.Equal(new[] { ItemType.Coin, ItemType.Bonus_Score }, Items(s)));

        ScoreManager.Instance.AddScore(50);
        NewStairs(3);
        // At 50 points Heart qualifies and, as the first entry, beats Coin on stairs laid from now
        // on. Bonus_Score still comes along.
        Assert.All(Stairs().TakeLast(3), s => Assert.Equal(new[] { ItemType.Bonus_Score, ItemType.Heart }, Items(s)));

        // An entry with frequency 0 never produces its item, so only Bonus_Score remains.
        Set(Game, "itemData", new[] { Item(ItemType.Magnet, 0, 0) });
        NewStairs(3);
        Assert.All(Stairs().TakeLast(3), s => Assert.Equal(new[] { ItemType.Bonus_Score }, Items(s)));
    }

    [Theory]
    [InlineData(149, 1)]
    [InlineData(150, 2)]
    [InlineData(1000, 3)]
    public void ObstaclesPerStairRiseWithTheScoreUpToTheCap(int score, int obstacles)
    {
        Load();
        Type("click PlayBtn");
        ScoreTo(score);
        Host.Frame();
        // One obstacle per stair below 150 and two from 150. A score of 1000 still gives 3, the
        // cap.
        Assert.Equal(obstacles, Get<int>(Game, "obstacleNumber"));

        NewStairs(20);
        // The busiest of twenty fresh stairs has exactly obstacleNumber obstacles, never more.
        Assert.Equal(obstacles, Stairs().TakeLast(20).Max(s => Obstacles(s).Length));
    }

    [Theory]
    [InlineData(199, 32)]
    [InlineData(200, 30)]
    [InlineData(5000, 18)]
    public void MovingPointsFallWithTheScoreDownToTheFloor(int score, int points)
    {
        PlayClear();
        ScoreTo(score);
        Host.Frame();
        // movingPoints falls from 32 to 30 at 200 points and stops at 18 however high the score
        // goes.
        Assert.Equal(points, Get<int>(Ball, "movingPoints"));
    }

    [Fact]
    public void TopSpeedHoldsTheMinimumForCrazyModeTimeThenRestores()
    {
        PlayClear();
        ScoreTo(250);
        Host.Frame();
        // At 250 points movingPoints is 30. MinimumMovingPoints forces it to 18; it is still 18
        // after 4.5 s and back to 30 by 5.5 s.
        Ball.MinimumMovingPoints();
        Host.Run(4.5f);
        Assert.Equal(18, Get<int>(Ball, "movingPoints"));
        Host.Run(1);
        Assert.Equal(30, Get<int>(Ball, "movingPoints"));
    }

    [Fact]
    public void PassedStairsAreLaidAheadAgainAtTopSpeed()
    {
        PlayClear();
        Ball.MinimumMovingPoints();
        Host.Run(4.5f);
        Assert.Equal(PlayerState.Living, Ball.PlayerState);
        // Even at 18, stair laying keeps at least ten stairs ahead of the ball.
        Assert.True(Stairs().Count(s => s.transform.position.z > Ball.transform.position.z) >= 10);
    }

    [Fact]
    public void AMysteryBoxOpenedWhileAnEventRunsDoesNothing()
    {
        PlayWithEvent(MysteryBoxEventType.Fill_Coin);
        // With the flag set by hand, a Fill_Coin box places no coin. Clearing the flag lets the
        // next box fill coins.
        Set(Game, "isHandleMysteryBoxEvent", true);
        OpenBox();
        Host.Run(0.5f);
        Assert.DoesNotContain(Active<ItemController>(), i => i.ItemType == ItemType.Coin);

        Set(Game, "isHandleMysteryBoxEvent", false);
        OpenBox();
        Host.Run(0.5f);
        Assert.Contains(Active<ItemController>(), i => i.ItemType == ItemType.Coin);
    }

    [Fact]
    public void CollectAllCoinsTakesTheCoinsInView()
    {
        PlayWithEvent(MysteryBoxEventType.Collect_All_Coins);
        Game.CreateCoin(Slot(-2), StairAhead(3));
        Game.CreateCoin(Slot(2), StairAhead(5));
        OpenBox();
        Host.Run(0.5f);
        Assert.Equal(2, CoinManager.Instance.Coins);
        // Both off-centre coins are taken, and no item at all is left, the box included.
        Assert.Empty(Active<ItemController>());
    }

    [Fact]
    public void FillCoinPutsOneCoinOnEachStairAhead()
    {
        PlayWithEvent(MysteryBoxEventType.Fill_Coin);
        float z = OpenBox();
        // The stairs whose z lies more than 1.5 stair lengths past the ball's z at opening. After
        // 0.9 s each of them holds exactly one item, a coin.
        var ahead = Stairs().Where(s => s.transform.position.z > z + 1.5f * MainScene.StairSize.z).ToList();
        Host.Run(0.9f);
        Assert.All(ahead, s => Assert.Equal(new[] { ItemType.Coin }, Items(s)));
    }

    [Fact]
    public void FillObstacleBlocksTheStairsAheadButLeavesALane()
    {
        PlayWithEvent(MysteryBoxEventType.Fill_Obstacle);
        float z = OpenBox();
        var ahead = Stairs().Where(s => s.transform.position.z > z + 2.5f * MainScene.StairSize.z).ToList();
        Host.Run(1);
        // Each stair beyond 2.5 stair lengths has one to four distinct obstacle x positions. The
        // next line checks that the obstacle count equals that number, so no two obstacles share a
        // slot.
        Assert.All(ahead, s => Assert.InRange(Obstacles(s).Select(o => o.transform.localPosition.x).Distinct().Count(), 1, 4));
        Assert.All(ahead, s => Assert.Equal(Obstacles(s).Length, Obstacles(s).Select(o => o.transform.localPosition.x).Distinct().Count()));
    }

    [Fact]
    public void FillObstacleLeavesTheNextTwoStairsClearWhereverThePoolStarts()
    {
        PlayWithEvent(MysteryBoxEventType.Fill_Obstacle);
        // After 14 hops the first active stair of the pool is the one after the box's stair.
        Host.Run(Hop * 14);
        // StairAhead(2) is read before the box is placed on StairAhead(1), so next is the stair
        // just after the box's stair.
        var next = StairAhead(2).GetComponent<StairController>();
        OpenBox();
        Host.Run(1);
        Assert.Empty(Obstacles(next));
    }

    [Fact]
    public void MaximumPlayerSpeedDropsToTheMinimumMovingPoints()
    {
        PlayWithEvent(MysteryBoxEventType.Maximum_Player_Speed);
        OpenBox();
        Host.Frame();
        // The event sets the same floor of 18 that a very high score reaches.
        Assert.Equal(18, Get<int>(Ball, "movingPoints"));
    }

    [Fact]
    public void ArrangeItemsPutsTheCoinsOrTheBonusScoresAheadInOneLane()
    {
        PlayWithEvent(MysteryBoxEventType.Arrange_Item_In_Single_Line);
        for (int i = 3; i <= 6; i++)
        {
            // Over stairs 3 to 6, coins take slots -2 to 1 and bonus scores take slots 1 to -2, so
            // the two types cross lanes.
            Game.CreateCoin(Slot(i - 5), StairAhead(i));
            Game.CreateBonusScore(Slot(4 - i), StairAhead(i));
        }
        // The snapshot is taken before the box exists, so the box is left out. The later filter on
        // activeSelf drops items that have been collected.
        var items = Active<ItemController>().ToList();
        OpenBox();
        Host.Run(1);
        var lanes = items.Where(i => i.gameObject.activeSelf).GroupBy(i => i.ItemType).Select(g => (g.Count(), g.Select(i => i.transform.localPosition.x).Distinct().Count()));
        // Each type maps to (count, distinct x count). One of the types must keep all four items
        // in a single lane.
        Assert.Contains((4, 1), lanes);
    }

    [Fact]
    public void ObstaclesTakeDistinctSlotsAndTheItemsAFreeOne()
    {
        Load(() =>
        {
            // Setting both bounds to 3 forces three obstacles per stair, and itemData allows only
            // coins.
            Set(Game, "minObstacleNumber", 3);
            Set(Game, "maxObstacleNumber", 3);
            Set(Game, "itemData", new[] { Item(ItemType.Coin, 1, 0) });
        });
        NewStairs(20);
        var stairs = Stairs().Skip(5).ToList();
        Assert.Contains(stairs, s => Obstacles(s).Length == 3);
        Assert.All(stairs, s =>
        {
            var xs = Obstacles(s).Select(o => o.transform.localPosition.x).ToList();
            Assert.Equal(xs.Count, xs.Distinct().Count());
            // No item shares an x position with an obstacle on the same stair.
            Assert.All(s.GetComponentsInChildren<ItemController>(), i => Assert.DoesNotContain(i.transform.localPosition.x, xs));
        });
    }

    [Fact]
    public void TheDailyRewardCountdownIsKeptAndEndsWhenItsTimeHasPassed()
    {
        // A negative spacing makes the reward claimable again right after a claim, even after
        // NewRun.
        PlayToGameOver(() => Set(DailyRewardManager.Instance, "hoursBetweenRewards", -1f));
        Type("click DailyRewardBtn");
        NewRun();
        Assert.True(DailyRewardManager.Instance.CanRewardNow());
        Assert.Equal("Grap", Scene.DailyRewardTxt.text);
        Assert.True(Scene.DailyRewardBtn.interactable);

        // With the default spacing, the near-24-hour countdown survives both Load and NewRun.
        PlayToGameOver();
        Type("click DailyRewardBtn");
        Host.Frame();
        AssertCountingDown();
        Load();
        AssertCountingDown();
        NewRun();
        AssertCountingDown();
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheFreeCoinsButtonShowsOnlyWithARewardedAdReady(bool ready)
    {
        PlayClear();
        SteerOff();
        Host.Run(1);
        // Readiness is changed during Revive, before Skip, and that state decides the game-over
        // button.
        AdNetwork.SetRewardedReady(ready);
        Type("click SkipBtn");
        Host.Run(0.6f);
        Assert.True(Scene.GameOverUI.activeSelf);
        Assert.Equal(ready, Scene.FreeCoinsBtn.activeSelf);
    }

    [Fact]
    public void BestScoreOnlyRisesAndCoinsAndSwitchesAreKept()
    {
        AdNetwork.SetRewardedReady(false);
        PlayClear();
        Game.CreateCoin(Slot(0), StairAhead(1));
        ScoreManager.Instance.AddScore(50);
        Host.Run(Hop + 0.05f);
        SteerOff();
        // The best score is read after the second death, once the 50 added points and the coin
        // have counted.
        int best = ScoreManager.Instance.BestScore;
        Host.Run(0.6f);
        Type("click ToggleSound");
        Type("click ToggleMusic");

        var oldGame = Game;
        Type("click RestartBtn");
        // Waits until the reloaded scene has replaced Game.
        RunUntil(() => Game != oldGame);
        Host.Frame();
        // The new run plays from score 0 and keeps both the best score and the one coin.
        Assert.Equal((GameState.Playing, 0, best, 1), (Game.GameState, ScoreManager.Instance.Score, ScoreManager.Instance.BestScore, CoinManager.Instance.Coins));
        Assert.True(Sounds.mute && Music.mute);
        SteerOff();
        // A lower score in the second run leaves the best score unchanged.
        Assert.True(ScoreManager.Instance.Score < best);
        Assert.Equal(best, ScoreManager.Instance.BestScore);

        NewRun();
        Assert.Equal((best, 1), (ScoreManager.Instance.BestScore, CoinManager.Instance.Coins));
        Assert.True(SoundManager.Instance.IsMuted() && SoundManager.Instance.IsMusicOff() && Sounds.mute && Music.mute);
    }

    [Theory]
    [InlineData(99, false)]
    [InlineData(100, true)]
    [InlineData(200, false)]
    public void StairsSlideBetweenTheLimitsOnlyWithinAScoreBand(int score, bool moving)
    {
        // A band from 100 to 200 points with frequency 1 and limits from -1.5 to 1.
        var band = new MovingStairData { minScoreToCreate = 100, maxScoreToCreate = 200, minMovingSpeed = 2, maxMovingSpeed = 3, lerpType = new[] { LerpType.EaseInOut }, frequency = 1, limitLeft = -1.5f, limitRight = 1 };
        Load(() => Set(Game, "movingStairData", new[] { band }));
        // 99 lies below the band, 100 lies inside it, and 200 lies outside it, so the upper bound
        // is exclusive.
        ScoreManager.Instance.AddScore(score);
        NewStairs(5);
        var stairs = Stairs().TakeLast(5).ToList();
        // Records the x of the five new stairs on each of 180 frames.
        var xs = Enumerable.Range(0, 180).SelectMany(_ => { Host.Frame(); return stairs.Select(s => s.transform.position.x); }).ToList();

        Assert.All(xs, x => Assert.InRange(x, -1.5f, 1));
        // Moving stairs reach both limits exactly, while the others stay at 0.
        Assert.Equal(moving ? (-1.5f, 1f) : (0f, 0f), (xs.Min(), xs.Max()));
    }

    [Theory]
    [InlineData(LerpType.Linear, 0, 0, 0)]
    [InlineData(LerpType.EaseIn, -1, -1, -1)]
    [InlineData(LerpType.EaseOut, 1, 1, 1)]
    [InlineData(LerpType.EaseInOut, -1, 0, 1)]
    public void EasingKeepsTheEndsAndBendsAgainstLinear(LerpType type, int quarter, int half, int threeQuarters)
    {
        var ends = new[] { -1f, 0, 1, 2 }.Select(t => EasyType.MatchedLerpType(type, t));
        // t values of -1 and 0 map to 0, and 1 and 2 map to 1, so inputs outside 0 to 1 are
        // clamped.
        Assert.Equal(new[] { 0f, 0, 1, 1 }, ends);
        // The sign of the eased value minus t: -1 means below linear, 0 means on it, 1 means
        // above. For example, EaseInOut is below at 0.25, equal at 0.5 and above at 0.75.
        var sides = new[] { 0.25f, 0.5f, 0.75f }.Select(t => Math.Sign(EasyType.MatchedLerpType(type, t) - t));
        Assert.Equal(new[] { quarter, half, threeQuarters }, sides);
    }

    private static ItemData Item(ItemType type, float frequency, int scoreToCreate)
    {
        return new ItemData { itemType = type, frequency = frequency, scoreToCreate = scoreToCreate };
    }

    private static ItemType[] Items(StairController stair)
    {
        // Sorted so the comparison does not depend on child order.
        return stair.GetComponentsInChildren<ItemController>().Select(i => i.ItemType).OrderBy(t => t).ToArray();
    }

    private static ObstacleController[] Obstacles(StairController stair)
    {
        return stair.GetComponentsInChildren<ObstacleController>();
    }

    /// <summary>
    /// Lays n new stairs and runs until their obstacles and items stand.
    /// </summary>
    private static void NewStairs(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Game.CreateNextStair();
        }
        // The 0.2 s run lets the new stairs' obstacles and items appear before they are inspected.
        Host.Run(0.2f);
    }

    /// <summary>
    /// Brings the score to a given value, once the first hop has scored its point.
    /// </summary>
    private static void ScoreTo(int score)
    {
        Host.Frame();
        // Adds the difference to the current score. For example, a score of 1 and a target of 150
        // gives AddScore(149). A target below the current score passes a negative amount.
        ScoreManager.Instance.AddScore(score - ScoreManager.Instance.Score);
    }

    private static void PlayWithEvent(MysteryBoxEventType type)
    {
        // The only event listed has frequency 1, so every box draws the given type.
        PlayClear(() => Set(Game, "mysteryBoxEventData", new[] { new EventData { eventType = type, frequency = 1 } }));
    }

    /// <summary>
    /// Puts a mystery box on the next stair and runs until the ball has opened it; returns the ball's z then.
    /// </summary>
    private static float OpenBox()
    {
        var stair = StairAhead(1);
        Game.CreateMysteryBox(Slot(0, 0.2f), stair);
        // Single throws unless the stair carries nothing but the box.
        var box = stair.GetComponentsInChildren<ItemController>().Single();
        // Runs until the box is deactivated, which happens when the ball opens it.
        RunUntil(() => !box.gameObject.activeSelf);
        return Ball.transform.position.z;
    }

    private static void AssertCountingDown()
    {
        Assert.False(DailyRewardManager.Instance.CanRewardNow());
        // Right after a claim, the time left lies between 23.9 and 24 hours.
        Assert.InRange(DailyRewardManager.Instance.TimeUntilNextReward.TotalHours, 23.9, 24);
        Assert.NotEqual("Grap", Scene.DailyRewardTxt.text);
    }
}

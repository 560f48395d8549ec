/*
 * Drives a freshly built game through simulated time and checks round start, ground building and
 * scrolling, jumping, rewards, enemies, the panels, message broadcasting and the ad and share
 * features. The constructor resets the engine, seeds UnityEngine.Random with 1 and builds the
 * stage, then caches the logic, layer and balance components from the same object. Tests advance
 * time with Engine.Run or with RunUntil in 0.02 s steps and press keys with Engine.Press. They
 * read side effects from Engine.played, whose entries look like "Animator MonkeyBody jump" or
 * "AudioSource LandSound". Some tests change balance or prefab settings before the round runs, so
 * that the ground built later uses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is static, so every test builds a fresh stage and runs alone.
public class GameTests {

    GameLogic logic;
    LayerController layers;
    GameBalance balance;

    /// <summary>
    /// Engine.Reset runs before Stage.Build so that no objects or played entries are left over from
    /// an earlier test, and the fixed seed makes random draws through UnityEngine.Random repeat
    /// from run to run.
    /// </summary>
    public GameTests() {
        Engine.Reset();
        UnityEngine.Random.InitState(1);
        logic = Stage.Build();
        layers = logic.GetComponent<LayerController>();
        balance = logic.GetComponent<GameBalance>();
    }

    /// <summary>
    /// done is checked before each step, so a condition that already holds costs no time; t counts
    /// simulated seconds, and the assertion fails the test once about 3000 steps (60 s by default)
    /// pass without done becoming true.
    /// </summary>
    void RunUntil(Func<bool> done, float seconds = 60) {
        for (float t = 0; !done(); t += 0.02f) {
            Assert.True(t < seconds, "timed out");
            Engine.Run(0.02f);
        }
    }

    /// <summary>
    /// The time guard keeps the wait from ending before the first frame has paused the round; the
    /// form arrives and unpauses only about 1.5 s in.
    /// </summary>
    void RunUntilRunning() {
        RunUntil(() => Time.time > 0.1f && !logic.GetPause());
    }

    bool Played(string what) {
        return Engine.played.Contains(what);
    }

    /// <summary>
    /// Sorting by x gives left-to-right order, which the Letter strings and the first-child picks
    /// depend on.
    /// </summary>
    List<Transform> Children(GameObject layer) {
        return layer.transform.Cast<Transform>().OrderBy(child => child.position.x).ToList();
    }

    // The land smoke moves into the same layer, so only rewards are picked out.
    List<Transform> Rewards() {
        return Children(layers.moveWithGroundLayers[0]).Where(child => child.GetComponent<Reward>() != null).ToList();
    }

    // No pits and no level changes, so that the form runs until rewards and enemies reach it.
    void FlatGround() {
        // The blank prefab gets the Ground tag and a flat box collider 4 units wide, so gap tiles
        // carry the form like other tiles; this must happen before the round builds ground from
        // the prefab.
        layers.groundBlankPerfab.tag = "Ground";
        layers.groundBlankPerfab.AddComponent<BoxCollider2D>().size = new Vector2(4, 0);
        balance.maxLevelStep = 0;
    }

    [Fact]
    public void RoundStartResetsThenOpensTheDoorAndMovesTheFormIn() {
        // distance is set to 9 before the first frame, so the label reading "0" afterwards shows
        // that round start resets it.
        logic.distance = 9;
        Engine.Run(0.02f);
        Assert.True(logic.GetPause());
        Assert.Equal("0", logic.UILabDistance.text);
        Assert.False(logic.defaultPlayer.gameObject.activeSelf);

        // After 1 s the door plays and the form appears at x -4 while the round is still paused;
        // 0.52 s later it stands at x 0 and the round runs.
        Engine.Run(1f);
        Assert.True(Played("Animator Door break"));
        Assert.True(logic.defaultPlayer.gameObject.activeSelf);
        Assert.Equal(-4, logic.defaultPlayer.transform.position.x);
        Assert.True(logic.GetPause());

        Engine.Run(0.52f);
        Assert.Equal(0, logic.defaultPlayer.transform.position.x);
        Assert.False(logic.GetPause());
    }

    [Fact]
    public void DistanceGrowsAtTheCurveSpeedAndTheBarFillsToTheThreshold() {
        // The curve runs from speed 2 at distance 0 to speed 4 at distance 10, so speed is 2 + 0.2
        // × distance; at distance 5 that gives 3.
        logic.speedWithDistance = new AnimationCurve(new Keyframe(0, 2), new Keyframe(10, 4));
        RunUntilRunning();
        Engine.Run(2f);
        Assert.Equal(2 + 0.2f * logic.distance, logic.gameSpeed, 0.05f);
        Assert.InRange(logic.distance, 4.5f, 7f);
        Assert.Equal(Mathf.RoundToInt(logic.distance).ToString(), logic.UILabDistance.text);

        // The bar fill is the score divided by the first upgrade threshold, and it updates on the
        // next frame.
        logic.AddScore(2);
        Engine.Run(0.02f);
        Assert.Equal(2f / logic.upgradeScores[0], logic.UIProgressBarImage.fillAmount);
    }

    [Fact]
    public void GroundIsBuiltInPlatformsScrollsWithParallaxAndReusesTiles() {
        Engine.Run(0.02f);
        List<Transform> opening = Children(layers.gameLayer);
        // The opening ground is one platform at height 0: a left edge, 20 middle tiles and a right
        // edge.
        Assert.Equal("L" + new string('M', 20) + "R", string.Concat(opening.Select(Letter)));
        Assert.All(opening, tile => Assert.Equal(0, tile.position.y));

        RunUntilRunning();
        HashSet<Transform> seen = new HashSet<Transform>();
        // Over 14 s no tile lies left of the startup tile, and fewer distinct tiles are seen than
        // the counter has made, so tiles are reused.
        for (int i = 0; i < 14; i++) {
            Engine.Run(1f);
            List<Transform> tiles = Children(layers.gameLayer);
            Assert.All(tiles, tile => Assert.True(tile.position.x >= layers.startupTile.transform.position.x));
            seen.UnionWith(tiles);
        }
        Assert.True(seen.Count < layers.GetTileCounter());

        List<Transform> now = Children(layers.gameLayer);
        string letters = string.Concat(now.Select(Letter));
        // The pattern allows the tail of a platform at the left, then gaps, then whole platforms
        // of L, at least two M and R, each followed by gaps, and it may end in a platform still
        // being built.
        Assert.Matches("^M*R?_*(LM{2,}R_+)+(LM*)?$", letters);
        Assert.Contains(now, tile => tile.position.y != 0 && Letter(tile) != '_');
        Assert.All(now, tile => Assert.Contains(tile.position.y, new[] { -3f, 0f, 3f }));

        // Sky, cloud and background follow the game layer at 0.5, 0.3 and 0.2 of its x; a game
        // layer at -100 puts them at -50, -30 and -20, with the background also wrapped by % 168.
        float x = layers.gameLayer.transform.position.x;
        Assert.Equal(x * 0.5f, layers.skyItemLayer.transform.position.x, 0.01f);
        Assert.Equal(x * 0.3f, layers.cloudLayer.transform.position.x, 0.01f);
        Assert.Equal(x * 0.2f % 168, layers.backgroundLayer.transform.position.x, 0.01f);
        Assert.Equal(x, layers.moveWithGroundLayers[0].transform.position.x);
    }

    [Fact]
    public void PressesJumpOnceMoreForTheBirdAndLandingResetsTheCount() {
        RunUntilRunning();
        // The monkey reaches a jump count of 2: the second press plays doublejump, and a third
        // press with Submit adds nothing.
        Player monkey = logic.currentPlayer;
        Engine.Press("Space");
        Engine.Run(0.1f);
        Assert.Equal(1, monkey.jumpCount);
        Assert.True(Played("Animator MonkeyBody jump") && Played("AudioSource JumpSound"));
        Engine.Press("Mouse0");
        Engine.Run(0.1f);
        Assert.True(Played("Animator MonkeyBody doublejump"));
        Engine.Press("Submit");
        Engine.Run(0.1f);
        Assert.Equal(2, monkey.jumpCount);

        // Clearing played first means that the land smoke and sounds checked next come from this
        // landing.
        Engine.played.Clear();
        RunUntil(() => monkey.jumpCount == 0);
        Assert.True(Played("ParticleSystem MonkeyLandSmoke") && Played("AudioSource LandSound") && Played("Animator MonkeyBody run"));

        // Two scores of 5 move the form up twice, to the bird; four Space presses then reach only
        // 3 jumps, and the bird plays no doublejump animation.
        logic.AddScore(5);
        logic.AddScore(5);
        Player bird = logic.currentPlayer;
        Engine.Run(0.1f);
        Engine.played.Clear();
        foreach (string key in new[] { "Space", "Space", "Space", "Space" }) {
            Engine.Press(key);
            Engine.Run(0.1f);
        }
        Assert.Equal(3, bird.jumpCount);
        Assert.False(Played("Animator BirdBody doublejump"));
    }

    [Fact]
    public void RewardsAddScoreFlyToTheBarAndUpgradeTheFormUpToTheBird() {
        FlatGround();
        // A reward rate of 1 and a roadblock rate of 0 put rewards on the ground and no enemies.
        balance.rewardRate = 1;
        balance.roadblockRate = 0;
        RectTransform bar = logic.UIProgress.GetComponent<RectTransform>();
        // With these anchors the bar centre sits at 70% of the screen width and 85% of its height,
        // which is where the peach must end up.
        bar.anchorMin = new Vector2(0.5f, 0.8f);
        bar.anchorMax = new Vector2(0.9f, 0.9f);
        RunUntilRunning();
        Transform reward = null;
        RunUntil(() => (reward = Rewards().FirstOrDefault()) != null);
        RunUntil(() => logic.score == 1);
        Assert.True(Played("AudioSource RewardSound"));
        // A collected reward leaves its layer and is deactivated.
        Assert.Null(reward.parent);
        Assert.False(reward.gameObject.activeSelf);

        PeachEffect peach = (PeachEffect)UnityEngine.Object.FindObjectsOfType(typeof(PeachEffect)).Single();
        Assert.Same(logic.UIProgress.transform.parent, peach.transform.parent);
        // The peach first rises within 0.1 s, reaches the bar centre by 0.36 s and is hidden by
        // 0.4 s.
        float y = peach.GetComponent<RectTransform>().anchoredPosition.y;
        Engine.Run(0.1f);
        Assert.InRange(peach.GetComponent<RectTransform>().anchoredPosition.y, y + 1, Screen.height * 0.85f);
        Engine.Run(0.26f);
        Vector2 flown = peach.GetComponent<RectTransform>().anchoredPosition;
        Assert.Equal(Screen.width * 0.7f, flown.x, Screen.width * 0.02f);
        Assert.Equal(Screen.height * 0.85f, flown.y, Screen.height * 0.02f);
        Engine.Run(0.04f);
        Assert.False(peach.gameObject.activeSelf);

        RunUntil(() => logic.currentPlayer.playerType == Player.PlayerType.Bird);
        Assert.True(Played("ParticleSystem UpgradeSmoke") && Played("AudioSource TigerSound") && Played("AudioSource BirdSound"));
        // Once the form is the bird, another score of 5 keeps it the bird and sets the score back
        // to 0.
        logic.AddScore(5);
        Assert.Equal(Player.PlayerType.Bird, logic.currentPlayer.playerType);
        Assert.Equal(0, logic.score);
    }

    [Fact]
    public void ARewardRateOf0StartsNoRewardRun() {
        FlatGround();
        balance.rewardRate = 0;
        balance.roadblockRate = 0;
        // A speed of 40 makes more than 500 tiles in 50 s, and none of them carries a reward.
        layers.standardSpeed = 40;
        RunUntilRunning();
        for (int i = 0; i < 100; i++) {
            Engine.Run(0.5f);
            Assert.Empty(Rewards());
        }
        Assert.True(layers.GetTileCounter() > 500);
    }

    [Fact]
    public void EnemiesGoOnMiddleTilesAndTakeAFormOrTheRound() {
        FlatGround();
        balance.rewardRate = 0;
        balance.roadblockRate = 1;
        RunUntilRunning();
        Engine.Run(0.02f);
        // One frame after the round starts, one ground item is queued.
        Assert.Equal(1, layers.GetGroundItemQueueCount());
        RunUntil(() => layers.groundItemLayer.transform.childCount > 0);
        Transform enemy = Children(layers.groundItemLayer)[0];
        Assert.Equal("MonkeyEnemy", enemy.gameObject.name);
        Transform tile = layers.GetLastTile().transform;
        Assert.Equal(GroundTile.GroundTileType.Middle, tile.GetComponent<GroundTile>().type);
        // The enemy stands centred on the last tile, a middle tile, one unit above it.
        Assert.Equal(tile.position.x, enemy.position.x);
        Assert.Equal(tile.position.y + 1, enemy.position.y);

        // The upgraded form loses one level to the enemy and shows the downgrade smoke; the next
        // hit, on the monkey, ends the round.
        logic.AddScore(5);
        RunUntil(() => logic.currentPlayer.playerType == Player.PlayerType.Monkey);
        Assert.True(Played("ParticleSystem DowngradeSmoke"));

        RunUntil(() => Played("Animator MonkeyBody die"));
        Assert.True(logic.GetPause());
        // The hand claps 0.8 s after the death animation and the result panel opens 1 s after the
        // clap.
        Engine.Run(0.78f);
        Assert.False(Played("Animator Hand clap"));
        Engine.Run(0.02f);
        Assert.True(Played("Animator Hand clap") && Played("AudioSource HandSound"));
        Engine.Run(0.98f);
        Assert.False(logic.UIPanelResult.activeSelf);
        Engine.Run(0.02f);
        Assert.True(logic.UIPanelResult.activeSelf);
    }

    [Fact]
    public void ARepeatingTriggerOnTheFormFiresAgainAfterEachInterval() {
        RunUntilRunning();
        GameObject spring = new GameObject("Spring");
        spring.transform.position = logic.currentPlayer.transform.position;
        // A 1×1 trigger is placed at the form; the played entry is named after its object, so
        // "Spring" is counted, and with repeat set it plays three times in 3.1 s.
        spring.AddComponent<BoxCollider2D>().size = new Vector2(1, 1);
        PlayerHitTrigger trigger = spring.AddComponent<PlayerHitTrigger>();
        trigger.triggerSound = spring.AddComponent<AudioSource>();
        trigger.triggerRepeat = true;
        Engine.Run(3.1f);
        Assert.Equal(3, Engine.played.Count(what => what == "AudioSource Spring"));
    }

    [Fact]
    public void AFallOpensTheResultPanelWhichClosesAndRestartsTheRound() {
        RunUntilRunning();
        // Without flat ground the form falls into a pit and ends below y -7, which opens the
        // result panel.
        RunUntil(() => logic.UIPanelResult.activeSelf);
        Assert.True(Played("Log OnPlayerDie"));
        Assert.True(logic.currentPlayer.transform.position.y < -7);

        logic.gameObject.SendMessage("ClosePanelResult");
        Assert.True(Played("Animator PanelResult moveout"));
        Engine.Run(0.76f);
        Assert.False(logic.UIPanelResult.activeSelf);

        // A restart puts the game layer back at x 0 with the 22 opening tiles, resets the distance
        // and pauses again for the entry.
        logic.gameObject.SendMessage("RestartGame");
        Engine.Run(0.1f);
        Assert.Equal(0, layers.gameLayer.transform.position.x);
        Assert.Equal(22, layers.gameLayer.transform.childCount);
        Assert.Equal(0, logic.distance);
        Assert.True(logic.GetPause());
        RunUntilRunning();
        Assert.Equal(0, logic.defaultPlayer.transform.position.y);

        logic.gameObject.SendMessage("GoToMainMenu");
        Assert.True(Played("LoadLevel Stage_MainMenu"));
    }

    [Fact]
    public void CancelOpensThePauseMenuWhichMovesOutAndResumes() {
        RunUntilRunning();
        // While the menu is open the round is paused and the distance stays frozen; the move-out
        // hides the panel between 0.74 s and 0.76 s, and only Resume lets the distance grow again.
        Engine.Press("Cancel");
        Engine.Run(0.02f);
        float distance = logic.distance;
        Assert.True(logic.GetPause() && logic.UIPanelMenu.activeSelf);

        logic.gameObject.SendMessage("ClosePanelMenu");
        Assert.True(Played("Animator PanelMenu moveout"));
        Engine.Run(0.74f);
        Assert.True(logic.UIPanelMenu.activeSelf);
        Engine.Run(0.02f);
        Assert.False(logic.UIPanelMenu.activeSelf);
        Assert.Equal(distance, logic.distance);

        logic.gameObject.SendMessage("Resume");
        Engine.Run(0.5f);
        Assert.True(logic.distance > distance);
    }

    /// <summary>
    /// Counts Ping messages; the object parameter takes the argument that BroadcastAll passes.
    /// </summary>
    class Receiver : MonoBehaviour {
        public int count;

        void Ping(object msg) {
            count++;
        }
    }

    [Fact]
    public void BroadcastAllReachesEachActiveObjectOnce() {
        GameObject root = new GameObject("Root"), child = new GameObject("Child"), hidden = new GameObject("Hidden");
        child.transform.parent = root.transform;
        hidden.SetActive(false);
        Receiver[] receivers = { root.AddComponent<Receiver>(), child.AddComponent<Receiver>(), hidden.AddComponent<Receiver>() };
        // Root and child each get one Ping, so a parent's children are not reached twice, and the
        // inactive object gets none.
        GameLogic.BroadcastAll("Ping", null);
        Assert.Equal(new[] { 1, 1, 0 }, receivers.Select(r => r.count));
    }

    [Fact]
    public void TheWatchAdButtonShowsWhileAnAdIsReadyCheckedAfter1sThenEvery5s() {
        // The button first appears between 0.98 s and 1.02 s; once hidden, it shows again 5 s
        // after that check.
        Engine.Run(0.98f);
        Assert.Null(GameObject.Find("WatchAdButton"));
        Engine.Run(0.04f);
        GameObject button = GameObject.Find("WatchAdButton");
        button.SetActive(false);
        Engine.Run(4.96f);
        Assert.False(button.activeSelf);
        Engine.Run(0.04f);
        Assert.True(button.activeSelf);
    }

    [Fact]
    public void WatchingAnAdLogsTheClickOpensTheConfirmPanelAndSavesTheReward() {
        // Advertisement.Show calls its callback with Finished at once, so the reward flag is saved
        // within this one call.
        GameObject.Find("AdRewards").SendMessage("OnWatchAdButtonClick");
        Assert.True(Played("Log Umeng event ClickAdRewardsButton"));
        Assert.NotNull(GameObject.Find("RewardsConfirmPanel"));
        Assert.True(ElbevelShare.IsNeedRewarded());
    }

    [Fact]
    public void TheShareRewardShowsOnOneRoundStartOnly() {
        RunUntilRunning();
        // With the flag set, the next round start shows only the ShareReward child and clears the
        // flag, so the round after has no ShareRewards group.
        ElbevelShare.SaveNeedReward(true);
        logic.gameObject.SendMessage("RestartGame");
        Engine.Run(0.1f);
        Transform group = GameObject.Find("ShareRewards").transform;
        Assert.Equal("ShareReward", group.Cast<Transform>().Single(reward => reward.gameObject.activeSelf).gameObject.name);
        Assert.False(ElbevelShare.IsNeedRewarded());

        logic.gameObject.SendMessage("RestartGame");
        Engine.Run(0.1f);
        Assert.Null(GameObject.Find("ShareRewards"));
    }

    [Fact]
    public void ReviewOpensTheStorePage() {
        GameObject.Find("Share").SendMessage("OnBtnReviewClick");
        Assert.True(Played("OpenURL market://details?id=com.pole.monkey"));
    }

    /// <summary>
    /// The tile type's numeric value indexes the string, so types 0 to 3 read as L, M, R and _.
    /// </summary>
    static char Letter(Transform tile) {
        return "LMR_"[(int)tile.GetComponent<GroundTile>().type];
    }
}

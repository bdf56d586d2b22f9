/*
 * End-to-end tests of the playing loop. Each test builds a fresh scene with Play.Start and drives
 * it with catches, misses, taps and named button presses. It then advances simulated time with
 * Host.Run (in seconds) or Host.Frame (one frame) and checks the visible text, the tower in
 * Player.instance.blocks, the ring queue on the game controller and the values saved in
 * PlayerPrefs. The static instances are read after each Start, so the tests depend on Start
 * replacing them. Run(1.1f) is used wherever the loser screen must already be open after a miss.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GameJobTests
{
    /// <summary>
    /// Reads the coin label as the player sees it, for example "Coins: 5", so assertions compare
    /// whole strings rather than a counter.
    /// </summary>
    private static string Points()
    {
        return GameController.instance.pointsText.text;
    }

    [Fact]
    public void StartShowsTheSavedLevelAndCoinsAndWaitsForStartGame()
    {
        // With startGame false, the level is loaded but play waits. The first ring ends at half a
        // turn and is coloured Good, with three rings queued behind it.
        var scene = Play.Start(points: 5, startGame: false);
        var level = LevelExecutor.instance;
        Assert.Equal("Level 1", level.levelText.text);
        Assert.Equal("1", level.currentLevelText.text);
        Assert.Equal("2", level.nextLevelText.text);
        Assert.Equal("Coins: 5", Points());
        Assert.Single(Player.instance.blocks);
        Assert.Equal(3, scene.game.nextBlocks.Count);
        Assert.Equal(0.5f, scene.game.currentBlock.end);
        Assert.Equal(scene.game.GetColor(ObjectColor.Good), scene.game.currentBlock.color);
        Host.Run(4);
        Assert.True(Camera.main.backgroundColor == BackgroundAnimator.instance.levelColors[0]);

        // A tap on the field before StartGame is pressed must not drop a ring, so the tower keeps
        // only its base block.
        Host.Press(Vector3.zero);
        Host.Frame();
        Assert.Single(Player.instance.blocks);
        scene.Press("StartGame");
        Play.Catch();
        Assert.Equal(2, Player.instance.blocks.Count);
    }

    [Fact]
    public void ACatchStacksTheRingAndMovesTheQueueUp()
    {
        var scene = Play.Start();
        var ring = scene.game.currentBlock;
        var next = scene.game.nextBlocks[0];
        var oldTop = Player.instance.currentBlock;
        // The caught ring becomes the tower top and stops turning, the previous top turns Neutral,
        // and the first queued ring moves up to be current.
        Play.Catch();
        Assert.Same(ring, Player.instance.currentBlock);
        Assert.Equal(0f, ring.rotationSpeed);
        Assert.Equal(scene.game.GetColor(ObjectColor.Neutral), oldTop.color);
        Assert.Same(next, scene.game.currentBlock);
        Assert.True(scene.game.levelProgressIndicator.localScale.x > 0);
        Assert.Equal(1, Combo.instance.comboValue);
        Assert.Contains(Host.Objects, o => o.name == "BlockSound(Clone)");
        Host.Run(2);
        // Two seconds after the catch, the stacked ring must have settled within 0.1 of x = 0.
        Assert.InRange(ring.transform.position.x, -0.1f, 0.1f);
    }

    [Fact]
    public void AMissShowsTheLoserScreenWithThePrice()
    {
        var scene = Play.Start();
        Play.Miss();
        Assert.Equal(3, Player.instance.blocks.Count);
        // The strip is found only by its x scale of 10, and its material must be fully red.
        var strip = Host.Objects.Select(o => o.GetComponent<Block>()).Single(b => b != null && b.transform.localScale.x == 10);
        Assert.Equal(1f, strip.myMeshRenderer.material.color.r);
        // The loser screen does not open on the frame of the miss; it is open by 1.1 s. With 0
        // coins against a price of "1", the coin button stays disabled.
        Assert.False(scene.looserScreen.activeSelf);
        Host.Run(1.1f);
        Assert.True(scene.looserScreen.activeSelf);
        Assert.Equal("1", scene.game.continueText.text);
        Assert.False(scene.game.continueButton.interactable);
        Host.Run(2.5f);
        // The ad countdown is checked only as being about half full 2.5 s after the screen opens.
        Assert.InRange(scene.adCountdown.fillAmount, 0.45f, 0.55f);
    }

    [Fact]
    public void ContinueForCoinsPaysAndHandsTheRingBack()
    {
        // With 3 coins and a price of 1, paying leaves "Coins: 2". The ring handed back is the one
        // that was first in the queue before the miss, and its speed is unchanged.
        var scene = Play.Start(points: 3);
        var ring = scene.game.nextBlocks[0];
        float speed = ring.rotationSpeed;
        Play.Miss();
        Host.Run(1.1f);
        Assert.True(scene.game.continueButton.interactable);
        Assert.True(scene.Press("ContinueForCoins"));
        Assert.Equal("Coins: 2", Points());
        Assert.Same(ring, scene.game.currentBlock);
        Assert.Equal(speed, ring.rotationSpeed);
        Assert.Equal(2, Player.instance.blocks.Count);
        Assert.Equal(scene.game.GetColor(ObjectColor.Good), Player.instance.currentBlock.color);
        Assert.False(scene.looserScreen.activeSelf);
    }

    [Fact]
    public void ContinueForCoinsDoesNothingWithoutTheCoins()
    {
        var scene = Play.Start();
        Play.Miss();
        Host.Run(1.1f);
        // Press reports false and the loser screen stays up when the player has 0 coins.
        Assert.False(scene.Press("ContinueForCoins"));
        Assert.True(scene.looserScreen.activeSelf);
    }

    [Fact]
    public void ContinueForAnAdIsFreeOnceTheVideoIsWatched()
    {
        var scene = Play.Start();
        var ring = scene.game.nextBlocks[0];
        Play.Miss();
        Host.Run(1.1f);
        // The ad result arrives one frame later: the screen is still open right after the press
        // and closed after Host.Frame, and no coins are spent.
        scene.Press("ContinueForAd");
        Assert.True(scene.looserScreen.activeSelf);
        Host.Frame();
        Assert.False(scene.looserScreen.activeSelf);
        Assert.Same(ring, scene.game.currentBlock);
        Assert.Equal("Coins: 0", Points());
    }

    [Fact]
    public void RestartBeginsTheLevelAgain()
    {
        var scene = Play.Start();
        var coin = scene.game.pickups[0];
        Play.Miss();
        Host.Run(1.1f);
        // The restart takes effect on the next frame. The level's first ring comes back with end
        // 0.5 and speed 0.3, and the tower shrinks to its base block.
        scene.Press("Restart");
        Host.Frame();
        // This is checked with == rather than Assert.Null, because a destroyed engine object
        // compares equal to null even though the reference itself is still set.
        Assert.True(coin == null);
        Assert.Single(Player.instance.blocks);
        Assert.Equal(0.5f, scene.game.currentBlock.end);
        Assert.Equal(0.3f, scene.game.currentBlock.rotationSpeed);
        Assert.False(scene.looserScreen.activeSelf);
        Play.Catch();
        Assert.Equal(2, Player.instance.blocks.Count);
    }

    [Fact]
    public void ResetProgressGoesBackToLevelOneWithNoCoins()
    {
        var scene = Play.Start(level: 3, points: 7);
        // The reset writes level 1 and 0 points to PlayerPrefs. The default of -1 below tells a
        // stored 0 apart from a missing key. Afterwards a tap must not start play.
        scene.Press("ResetProgress");
        Assert.Equal("Level 1", LevelExecutor.instance.levelText.text);
        Assert.Equal("Coins: 0", Points());
        Assert.Equal(1, PlayerPrefs.GetInt("level"));
        Assert.Equal(0, PlayerPrefs.GetInt("points", -1));
        Host.Press(Vector3.zero);
        Host.Frame();
        Assert.Single(Player.instance.blocks);
    }

    [Fact]
    public void SoundToggles()
    {
        var scene = Play.Start();
        // Each press flips the label, the AudioListener pause and the sprite together, and a
        // second press restores all three.
        scene.Press("ChangeSound");
        Assert.Equal("Sound OFF", scene.game.soundText.text);
        Assert.True(AudioListener.pause);
        Assert.Same(scene.game.soundOfSprite, scene.game.soundImage.sprite);
        scene.Press("ChangeSound");
        Assert.Equal("Sound ON", scene.game.soundText.text);
        Assert.False(AudioListener.pause);
        Assert.Same(scene.game.soundOnSprite, scene.game.soundImage.sprite);
    }

    // Level 3 has no file, so it plays level 200: five rings, then the finish ring.
    private static void FinishLevel(GameScene scene)
    {
        // The loop stops as soon as the finish ring becomes current, without tapping it. The 3.2 s
        // run that follows is what brings up the victory screen in the tests that call this.
        while (!scene.game.currentBlock.finishBlock)
        {
            Play.Catch();
        }
        Host.Run(3.2f);
    }

    [Fact]
    public void TheFinishRingEndsTheLevelAndTheNextOneStarts()
    {
        var scene = Play.Start(level: 3);
        // An absent level file is reported in Play.Log as "Missing Level: 3" rather than failing
        // the start.
        Assert.Contains("Missing Level: 3", Play.Log.ToString());
        FinishLevel(scene);
        Assert.True(scene.victoryScreen.activeSelf);
        Assert.Equal("Level 3 passed", scene.victoryScreen.GetComponent<TMPro.TextMeshProUGUI>().text);
        // While the victory screen is shown, the camera has moved past x = -16. After 3 more
        // seconds it rests at (-16, 0, 0), and the next level accepts a catch without StartGame.
        Assert.True(scene.game.camera.transform.position.x < -16f);
        Host.Run(3);
        Assert.False(scene.victoryScreen.activeSelf);
        Assert.Equal("Level 4", LevelExecutor.instance.levelText.text);
        Assert.True(scene.game.camera.transform.position == new Vector3(-16, 0, 0));
        Assert.Single(Player.instance.blocks);
        Play.Catch();
        Assert.Equal(2, Player.instance.blocks.Count);
    }

    [Fact]
    public void ThreeQuickCatchesMakeACombo()
    {
        var scene = Play.Start(level: 5);
        Play.Catch();
        Play.Catch();
        // Two catches show no combo text; the third shows "x3", activates the image and fires the
        // panel's "Show" trigger.
        Assert.Equal("", Combo.instance.comboValueText.text);
        Play.Catch();
        Assert.Equal("x3", Combo.instance.comboValueText.text);
        Assert.True(Combo.instance.comboImage.gameObject.activeSelf);
        Assert.Contains("Show", Combo.instance.comboPanel.GetComponent<Animator>().triggers);
        Host.Run(2.7f);
        // When the combo ends without a miss, its text turns green and a three-ring combo pays one
        // coin.
        Assert.True(Combo.instance.comboValueText.faceColor == Color.green);
        Assert.Equal("Coins: 1", Points());
    }

    [Fact]
    public void AMissEndsTheComboRedAndUnpaid()
    {
        var scene = Play.Start(level: 5);
        Play.Catch();
        Play.Catch();
        Play.Miss();
        // A miss turns the combo text red at once, and no coin has been paid one second later.
        Assert.True(Combo.instance.comboValueText.faceColor == Color.red);
        Host.Run(1);
        Assert.Equal("Coins: 0", Points());
    }

    [Fact]
    public void ACloseOnePaysFiveCoins()
    {
        var scene = Play.Start();
        // The tap is timed for the moment the ring's start has just passed a whole turn, within
        // 0.015. Only closeOne1 fires, and the five coins are counted up: two by 0.5 s and all
        // five by 1.1 s.
        Play.TapWhen(b => b.currentStartMod1 > 0f && b.currentStartMod1 < 0.015f);
        Assert.Equal(new[] { "Show" }, scene.game.closeOne1.triggers);
        Assert.Empty(scene.game.closeOne2.triggers);
        Host.Run(0.5f);
        Assert.Equal("Coins: 2", Points());
        Host.Run(0.6f);
        Assert.Equal("Coins: 5", Points());
    }

    [Fact]
    public void ACaughtRingCollectsACoinAndLosesOnABomb()
    {
        var scene = Play.Start();
        var coin = scene.game.pickups.Single(p => p.type == PickupType.Coin);
        Play.Catch();
        Play.Catch();
        Host.Run(1);
        Assert.True(coin.pickupEnabled);
        // The tap waits until the ring covers the top and passes over the coin's angle. The coin
        // is then destroyed and adds one coin.
        Play.TapWhen(b => Play.Covers(b) && Play.Over(b, Play.Turn(coin)));
        Host.Run(1);
        Assert.True(coin == null);
        Assert.Equal("Coins: 1", Points());

        var bomb = scene.game.pickups.Single(p => p.type == PickupType.Bomb);
        Play.Catch();
        Host.Run(1);
        // An offset of 0.02 past the bomb's angle puts the ring over the bomb, which loses the
        // game once the loser screen opens.
        Play.TapWhen(b => Play.Covers(b) && Play.Over(b, Play.Turn(bomb) + 0.02f));
        Host.Run(1.5f);
        Assert.True(bomb == null);
        Assert.True(scene.looserScreen.activeSelf);
    }

    [Fact]
    public void LevelAndCoinsAreThereAtTheNextStart()
    {
        var scene = Play.Start(level: 3, points: 4);
        FinishLevel(scene);
        Host.Run(3);
        var coins = Points();
        // keepSaved restarts without clearing PlayerPrefs, so level 4 and the coin count must both
        // carry over.
        Play.Start(keepSaved: true);
        Assert.Equal("Level 4", LevelExecutor.instance.levelText.text);
        Assert.Equal(coins, Points());
    }

    [Fact]
    public void TheFpsDisplayShowsTheFrameTime()
    {
        Play.Start();
        Host.Run(3);
        // This passes only if the host steps frames of 1/60 s: 1000 / 60 rounds to 16.7 ms.
        Assert.Contains("16.7 ms (60 fps)", Host.Labels);
    }
}

/*
 * Rule-level tests run against a started scene. They cover arc overlap on a unit turn with
 * wraparound, and whether a ring's hazard span stays clear of the tower top. They also check how
 * CreateBlock builds cones and see-through mesh segments, the colour presets chosen by level,
 * combo payout tiers, bomb durability, and what a continue restores after a bomb loss.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests
{
    [Fact]
    public void ArcsOverlapOnlyWhenTheyShareMoreThanAnEnd()
    {
        var game = Play.Start().game;
        // Arcs are start and end in turns. 0.9 to 0.1 wraps through zero, so it overlaps 0.05 to
        // 0.2 but not 0.2 to 0.3. Arcs that only touch, such as 0.1 to 0.2 and 0.2 to 0.3, do not
        // count as overlapping.
        Assert.True(game.DoesLinesOverlap(0.1f, 0.3f, 0.2f, 0.4f));
        Assert.False(game.DoesLinesOverlap(0.1f, 0.2f, 0.3f, 0.4f));
        Assert.True(game.DoesLinesOverlap(0.1f, 0.4f, 0.2f, 0.3f));
        Assert.True(game.DoesLinesOverlap(0.9f, 0.1f, 0.05f, 0.2f));
        Assert.True(game.DoesLinesOverlap(0.05f, 0.2f, 0.9f, 0.1f));
        Assert.False(game.DoesLinesOverlap(0.9f, 0.1f, 0.2f, 0.3f));
        Assert.False(game.DoesLinesOverlap(0.1f, 0.2f, 0.2f, 0.3f));
    }

    [Fact]
    public void ARingCoversTheTopOnlyWithItsHazardSpanClear()
    {
        var game = Play.Start(startGame: false).game;
        var ring = BlockGenerator.instance.CreateBlock(0, 0.4f, 0.1f, 0.2f);
        var target = BlockGenerator.instance.CreateBlock(0, 0.05f);
        // The Rotate calls accumulate: the 0.05-wide target sits at 0.15 inside the hazard span,
        // then at 0.3 inside the ring and clear of the hazard, then at 0.6 beyond the ring's 0.4
        // end.
        target.Rotate(0.15f);
        Assert.False(game.BlocksCover(ring, target));
        target.Rotate(0.15f);
        Assert.True(game.BlocksCover(ring, target));
        target.Rotate(0.3f);
        Assert.False(game.BlocksCover(ring, target));
    }

    [Fact]
    public void CreateBlockBuildsTheHazardSpanWithConesAndTheFinishRingWithStripes()
    {
        Play.Start(startGame: false);
        var hazard = BlockGenerator.instance.CreateBlock(0, 0.4f, 0.1f, 0.2f);
        Assert.True(hazard.badEnabled);
        // The hazard span read back is not exactly the requested 0.1 to 0.2, so only ranges are
        // asserted.
        Assert.InRange(hazard.currentBadStart, 0.11f, 0.13f);
        Assert.InRange(hazard.currentBadEnd, 0.22f, 0.23f);
        Assert.Equal(6, hazard.cones.Count);
        Assert.All(hazard.cones, c => Assert.Same(hazard.transform, c.transform.parent));
        // The hazard span gives six cones parented to the ring and six see-through segments, while
        // the full-turn finish ring is striped with 27.
        Assert.Equal(6, SeeThroughSegments(hazard));

        var finish = BlockGenerator.instance.CreateBlock(0, 1, 0, 0, true);
        Assert.False(finish.badEnabled);
        Assert.Equal(27, SeeThroughSegments(finish));

        var plain = BlockGenerator.instance.CreateBlock(0, 0.3f);
        Assert.False(plain.badEnabled);
        Assert.Empty(plain.cones);
        Assert.Equal(0, SeeThroughSegments(plain));
        Assert.Equal(0.3f, plain.currentEnd);
    }

    // Segments left to the see-through submesh leave zeroed, degenerate triangles in the solid one.
    private static int SeeThroughSegments(Block block)
    {
        var t = block.GetComponent<MeshFilter>().mesh.triangles;
        // This counts the all-zero triangles and divides by 8, so each segment is taken to hold
        // eight triangles; for example, 48 zeroed triangles give 6.
        return Enumerable.Range(0, t.Length / 3).Count(i => t[3 * i] == 0 && t[3 * i + 1] == 0 && t[3 * i + 2] == 0) / 8;
    }
}

public class GameRuleTests
{
    [Fact]
    public void ColoursCycleThroughThePresetByLevel()
    {
        var scene = Play.Start(level: 5, startGame: false);
        var preset = scene.game.objectsColorPreset;
        // Level 5 takes entry 1 of each colour list and of levelColors, where level 1 took entry
        // 0.
        Assert.Equal(preset.goodColor[1], scene.game.GetColor(ObjectColor.Good));
        Assert.Equal(preset.badColor[1], scene.game.GetColor(ObjectColor.Bad));
        Assert.Equal(preset.neutralColor[1], scene.game.GetColor(ObjectColor.Neutral));
        Host.Run(4);
        Assert.True(Camera.main.backgroundColor == BackgroundAnimator.instance.levelColors[1]);
    }

    [Fact]
    public void ComboCoinsGrowInTiersByLength()
    {
        Play.Start(startGame: false);
        int paid = 0;
        // The coins paid never reset between rounds, so each round adds its tier's reward to the
        // running total: combos of length 4, 6, 9, 14 and 15 pay 1, 2, 3, 4 and 5.
        foreach (var (length, reward) in new[] { (4, 1), (6, 2), (9, 3), (14, 4), (15, 5) })
        {
            Combo.instance.comboValue = length;
            // Hide(true) is started directly as a coroutine to pay for the set length without
            // playing the catches, and 0.6 s lets the payout finish.
            Combo.instance.StartCoroutine(Combo.instance.Hide(true));
            Host.Run(0.6f);
            paid += reward;
            Assert.Equal("Coins: " + paid, GameController.instance.pointsText.text);
        }
    }

    [Fact]
    public void ABombFallsAwayAfterItsDurabilityInCatches()
    {
        var game = Play.Start().game;
        Play.Catch();
        var bomb = game.pickups.Single(p => p.type == PickupType.Bomb);
        for (int i = 0; i < 4; i++)
        {
            Play.TapWhen(b => Play.Covers(b) && Play.Clear(b, Play.Turn(bomb)));
            Host.Run(1);
        }
        // Four passes that stay clear of the bomb leave its durablity at 1 and still enabled; the
        // fifth disables it.
        Assert.Equal(1, bomb.durablity);
        Assert.True(bomb.pickupEnabled);
        Play.TapWhen(b => Play.Covers(b) && Play.Clear(b, Play.Turn(bomb)));
        Host.Run(1);
        Assert.False(bomb.pickupEnabled);
        // A disabled bomb drops its model below y = -20. It leaves the pickups list a second later
        // and is destroyed after three more seconds.
        Assert.True(bomb.model.position.y < -20f);
        Host.Run(1);
        Assert.DoesNotContain(bomb, game.pickups);
        Host.Run(3);
        Assert.True(bomb == null);
    }

    [Fact]
    public void AContinueAfterABombLossRetriesTheRingThatHitIt()
    {
        // Three rings queued on level 1; on level 3 (level 200) only the finish ring is left queued,
        // then none, with the finish ring current.
        foreach (var (level, queued) in new[] { (1, 3), (3, 1), (3, 0) })
        {
            var scene = Play.Start(level: level);
            var game = scene.game;
            do
            {
                Play.Catch();
            }
            while (game.nextBlocks.Count > queued);
            var hitRing = Player.instance.currentBlock;
            var current = game.currentBlock;
            var queue = game.nextBlocks.ToList();
            var tower = Player.instance.blocks.Count;
            // GameOver(true) ends the run as a bomb hit, and the tower keeps its length until the
            // player continues.
            game.GameOver(true);
            Host.Run(1.1f);
            Assert.True(scene.looserScreen.activeSelf);
            Assert.Equal(tower, Player.instance.blocks.Count);
            // The finish ring keeps its own white.
            Assert.Equal(current.finishBlock ? Color.white : game.GetColor(ObjectColor.Neutral), current.color);
            scene.Press("ContinueForAd");
            Host.Frame();
            Assert.Same(hitRing, game.currentBlock);
            Assert.Equal(new[] { current }.Concat(queue), game.nextBlocks);
            // After the continue, the hit ring on top of the tower becomes current again, the
            // former current ring goes back to the front of the queue, and the tower is one block
            // shorter.
            Assert.Equal(tower - 1, Player.instance.blocks.Count);
        }
    }
}

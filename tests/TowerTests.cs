/*
 * Checks Player's ring stacking in a scene started without a running game, and that SomeUtils text
 * conversion round-trips.
 */
using UnityEngine;
using Xunit;

public class TowerTests
{
    [Fact]
    public void CatchStacksTheRingOnTopAndBlockBackTakesItOff()
    {
        // The game is not started, so only the test's own calls change the tower.
        var scene = Play.Start(startGame: false);
        var player = Player.instance;
        var baseRing = player.currentBlock;
        var ring = BlockGenerator.instance.CreateBlock(0, 0.3f);
        // A nonzero speed and a raised position show that catching stops the ring and sets it to 0
        // on top. The previous top moves down by the generator's depth and turns neutral.
        ring.rotationSpeed = 0.5f;
        ring.SetPositionInstant(24);

        player.CatchNewBlock(ring, false);
        Assert.Equal(new[] { baseRing, ring }, player.blocks);
        Assert.Same(ring, player.currentBlock);
        Assert.Equal(0f, ring.rotationSpeed);
        Assert.Equal(0f, ring.position);
        Assert.Equal(-BlockGenerator.instance.depth, baseRing.position);
        Assert.Equal(scene.game.GetColor(ObjectColor.Neutral), baseRing.color);

        // BlockBack returns the removed ring and moves the base back to position 0.
        Assert.Same(ring, player.BlockBack());
        Assert.Equal(new[] { baseRing }, player.blocks);
        Assert.Same(baseRing, player.currentBlock);
        Assert.Equal(0f, baseRing.position);
    }

    [Fact]
    public void SomeUtilsRoundTripsText()
    {
        // Two characters give four bytes. The second assert shows non-ASCII characters survive the
        // round trip.
        Assert.Equal(4, SomeUtils.GetBytes("ab").Length);
        Assert.Equal("{\"k\":\"é€\"}", SomeUtils.GetString(SomeUtils.GetBytes("{\"k\":\"é€\"}")));
    }
}

using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests
{
    [Fact]
    public void ArcsOverlapOnlyWhenTheyShareMoreThanAnEnd()
    {
        var game = Play.Start().game;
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
        Assert.InRange(hazard.currentBadStart, 0.11f, 0.13f);
        Assert.InRange(hazard.currentBadEnd, 0.22f, 0.23f);
        Assert.Equal(6, hazard.cones.Count);
        Assert.All(hazard.cones, c => Assert.Same(hazard.transform, c.transform.parent));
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
        return Enumerable.Range(0, t.Length / 3).Count(i => t[3 * i] == 0 && t[3 * i + 1] == 0 && t[3 * i + 2] == 0) / 8;
    }
}

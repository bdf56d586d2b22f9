using System;
using System.IO;
using UnityEngine;
using Xunit;

// The game keeps static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game scene with the example's scene code on fresh saved values, and drives it.
/// </summary>
public static class Play
{
    public static StringWriter Log;

    public static GameScene Start(int level = 0, int points = 0, bool startGame = true, bool keepSaved = false)
    {
        if (!keepSaved)
        {
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "tap-tests-" + Guid.NewGuid() + ".json");
            if (level > 0)
            {
                PlayerPrefs.SetInt("level", level);
            }
            PlayerPrefs.SetInt("points", points);
        }
        Log = new StringWriter();
        Console.SetOut(Log);
        var scene = GameScene.Load();
        Host.Frame();
        if (startGame)
        {
            scene.Press("StartGame");
        }
        return scene;
    }

    public static bool Overlaps(Block block)
    {
        var top = Player.instance.currentBlock;
        return GameController.instance.DoesLinesOverlap(block.currentStartMod1, block.currentEndMod1, top.currentStartMod1, top.currentEndMod1);
    }

    public static bool Covers(Block block)
    {
        var top = Player.instance.currentBlock;
        return Overlaps(block) && !(block.badEnabled && GameController.instance.DoesLinesOverlap(block.currentBadStartMod1, block.currentBadEndMod1, top.currentStartMod1, top.currentEndMod1));
    }

    /// <summary>
    /// Runs frames until the current ring meets the condition, then taps.
    /// </summary>
    public static void TapWhen(Func<Block, bool> ready)
    {
        for (int i = 0; i < 600 && !ready(GameController.instance.currentBlock); i++)
        {
            Host.Frame();
        }
        Assert.True(ready(GameController.instance.currentBlock), "the moment to tap never came");
        Host.Press(Vector3.zero);
        Host.Frame();
    }

    /// <summary>
    /// Taps on a safe overlap, not a close one (edges under 0.04 turns apart either way round).
    /// </summary>
    public static void Catch()
    {
        var top = Player.instance.currentBlock;
        TapWhen(b => Covers(b) && Apart(b.currentStartMod1, top.currentEndMod1) && Apart(b.currentEndMod1, top.currentStartMod1));
    }

    private static bool Apart(float a, float b)
    {
        return Mathf.Abs(a - b) is > 0.04f and < 0.96f;
    }

    // The base ring is whole, so a miss needs a ring caught before it.
    public static void Miss()
    {
        Catch();
        TapWhen(b => !Overlaps(b));
    }

    /// <summary>
    /// Whether the ring's arc passes over the given turn (a pickup's model hangs half a turn from
    /// its own turn), with some room at both ends.
    /// </summary>
    public static bool Over(Block block, float turn)
    {
        var (from, length) = Place(block, turn);
        return from > 0.06f && from < length - 0.06f;
    }

    // The ring's arc stays clear of the turn by the same room.
    public static bool Clear(Block block, float turn)
    {
        var (from, length) = Place(block, turn);
        return from > length + 0.06f && from < 0.94f;
    }

    // How far past the ring's start the turn lies, and the ring's length, both in turns.
    private static (float from, float length) Place(Block block, float turn)
    {
        return ((turn - block.currentStartMod1 + 2f) % 1f, (block.currentEndMod1 - block.currentStartMod1 + 2f) % 1f);
    }

    public static float Turn(Pickup pickup)
    {
        return 0.5f + pickup.currentStartMod1;
    }
}

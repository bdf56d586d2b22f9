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

    public static GameScene Start(int level = 0, int points = 0, bool startGame = true)
    {
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "tap-tests-" + Guid.NewGuid() + ".json");
        if (level > 0)
        {
            PlayerPrefs.SetInt("level", level);
        }
        PlayerPrefs.SetInt("points", points);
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

    public static bool Covers(Block block)
    {
        var game = GameController.instance;
        var top = Player.instance.currentBlock;
        bool overlap = game.DoesLinesOverlap(block.currentStartMod1, block.currentEndMod1, top.currentStartMod1, top.currentEndMod1);
        return overlap && !(block.badEnabled && game.DoesLinesOverlap(block.currentBadStartMod1, block.currentBadEndMod1, top.currentStartMod1, top.currentEndMod1));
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

    public static void Catch()
    {
        TapWhen(Covers);
    }

    public static void Miss()
    {
        TapWhen(b => !Covers(b));
    }
}

// The example host: plays the part of the Unity player. It loads a scene, runs its frames and reads
// commands, one a line, until `quit` or the end of input, printing what the screen shows after each.
//   dotnet run --project example                      the game
//   dotnet run --project example -- pmtest [novideo]  the plugin test screen (novideo: no video to show)
//   dotnet run --project example -- save              a short run of the cloud-save helper
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        var mode = args.Length > 0 ? args[0] : "game";
        if (mode == "save")
        {
            SaveExample();
            return;
        }
        GameScene game = null;
        if (mode == "pmtest")
        {
            PluginManager.VideoAvailable = Array.IndexOf(args, "novideo") < 0;
            PMTestScene.Load();
        }
        else
        {
            game = GameScene.Load();
        }
        Host.Frame();
        Print(game);
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            var words = line.Trim().Split(' ', 2);
            switch (words[0])
            {
                case "tap":
                    Host.Press(new Vector3(300, 500, 0));
                    Host.Frame();
                    break;
                case "wait":
                    Host.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "press":
                    if (game == null || !game.Press(words[1]))
                    {
                        Console.WriteLine(words[1] + " does nothing");
                    }
                    Host.Frame();
                    break;
                case "click":
                    Host.Click(words[1]);
                    Host.Frame();
                    break;
                default:
                    Console.WriteLine("commands: tap, wait S, press NAME, click LABEL, quit");
                    continue;
            }
            Print(game);
        }
    }

    private static void Print(GameScene game)
    {
        Console.WriteLine(game != null ? game.Show() : "[Show wideo]" + (Host.Objects.Any(o => o.name == "Cube") ? " | a cube" : ""));
        Console.WriteLine();
    }

    private static void ShowSave(string step)
    {
        Console.WriteLine($"{step}: coins {AndroidSave.GetInt("coins", 0)}, name '{AndroidSave.GetString("name", "")}', volume {AndroidSave.GetFloat("volume", 1f)}");
    }

    private static void SaveExample()
    {
        PM.CloudSave.LoadCompleteHandler = () => Debug.Log("LoadCompleteHandler called");
        ShowSave("start");
        AndroidSave.SetInt("coins", AndroidSave.GetInt("coins", 0) + 10);
        AndroidSave.SetString("name", "offline player");
        AndroidSave.SetFloat("volume", 0.5f);
        AndroidSave.Synchronize();
        ShowSave("offline, set and synchronized");
        Console.WriteLine("PlayerPrefs AndroidSave: " + PlayerPrefs.GetString("AndroidSave"));
        PluginManager.SignIn("alice");
        Host.Run(0.1f);
        ShowSave("signed in as alice, cloud merged");
        AndroidSave.SetInt("coins", AndroidSave.GetInt("coins", 0) + 5);
        AndroidSave.Synchronize();
        Host.Run(0.1f);
        ShowSave("online, synchronized");
        Console.WriteLine("cloud save: " + SomeUtils.GetString(PluginManager.CloudData("cloudsave")));
        PluginManager.SignOut();
        ShowSave("signed out");
        Console.WriteLine("PlayerPrefs AndroidSave: " + PlayerPrefs.GetString("AndroidSave"));
    }
}

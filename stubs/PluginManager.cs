// Stand-in for the plugin manager that fronts the ad network, the game-services sign-in and the
// cloud save, with the PM pieces, AndroidGameCenterProvider and EtceteraAndroid beside it. Answers
// come on a later frame; cloud saves are kept per signed-in player in memory. SignIn, SignOut,
// VideoAvailable, VideoReward and CloudData are the services' side, for a host or a test.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PluginManager
{
    public static event Action PluginManagerIsReadyEvent;
    public static event Action<int> VideoWatchedWithSuccessEvent;
    public static event Action FailWhileWathchingVideoEvent;
    public static event Action LoginInGCSuccessfullEvent;
    public static event Action LoggedOutGC;
    public static event Action<byte[]> LoadCloudSuccessEvent;
    public static event Action LoadCloudFailEvent;
    public static event Action SaveCloudSuccessEvent;
    public static event Action SaveCloudFailEvent;

    // Whether the ad network has a video to play when one is shown.
    public static bool VideoAvailable = true;
    public static int VideoReward = 1;

    private static string player;
    private static readonly Dictionary<string, byte[]> cloud = new Dictionary<string, byte[]>();

    public static bool IsPluginManagerReady { get; private set; }

    // A handler whose object has been destroyed is not called.
    private static void Raise(Delegate handlers, params object[] args)
    {
        foreach (var handler in handlers?.GetInvocationList() ?? new Delegate[0])
        {
            if (!(handler.Target is UnityEngine.Object target) || target != null)
            {
                handler.DynamicInvoke(args);
            }
        }
    }

    public static void StartPluginManager()
    {
        IsPluginManagerReady = true;
        Raise(PluginManagerIsReadyEvent);
    }

    // Once started, the network reports a video for any placement.
    public static bool IsAnyVideoAdAvaileable(string placement)
    {
        return IsPluginManagerReady;
    }

    public static void ShowVideoForCoin(string placement)
    {
        Engine.Later(() =>
        {
            if (VideoAvailable)
            {
                Raise(VideoWatchedWithSuccessEvent, VideoReward);
            }
            else
            {
                Raise(FailWhileWathchingVideoEvent);
            }
        });
    }

    public static void SignIn(string name)
    {
        player = name;
        Raise(LoginInGCSuccessfullEvent);
    }

    public static void SignOut()
    {
        player = null;
        Raise(LoggedOutGC);
    }

    public static bool GameCenterIsSignedIn()
    {
        return player != null;
    }

    public static string GetGameCenterPlayerName()
    {
        return player;
    }

    public static bool isAmazonBuild()
    {
        return false;
    }

    // Saves are kept per signed-in player and save name.
    private static string Key(string saveName)
    {
        return player + "/" + saveName;
    }

    public static byte[] CloudData(string saveName)
    {
        return cloud.TryGetValue(Key(saveName), out var data) ? data : null;
    }

    public static void LoadGameData(string saveName)
    {
        Engine.Later(() =>
        {
            if (player == null)
            {
                Raise(LoadCloudFailEvent);
            }
            else
            {
                Raise(LoadCloudSuccessEvent, CloudData(saveName) ?? new byte[0]);
            }
        });
    }

    public static void SaveGame(string saveName, byte[] data)
    {
        Engine.Later(() =>
        {
            if (player == null)
            {
                Raise(SaveCloudFailEvent);
            }
            else
            {
                cloud[Key(saveName)] = data;
                Raise(SaveCloudSuccessEvent);
            }
        });
    }

    public static void DeleteGame(string saveName)
    {
        cloud.Remove(Key(saveName));
    }
}

public static class AndroidGameCenterProvider
{
    public static bool IsCloudSaveEnabled = true;
}

public static class EtceteraAndroid
{
    public static void showToast(string text, bool longDuration)
    {
        Debug.Log("Toast: " + text);
    }
}

namespace PM
{
    public static class CloudSave
    {
        public static Action LoadCompleteHandler;
    }
}

namespace PM.Utils
{
    public static class PMLogger
    {
        public static bool DEBUG;

        public static void Log(string message)
        {
            Debug.Log(message);
        }
    }
}

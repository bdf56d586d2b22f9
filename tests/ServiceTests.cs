/*
 * Exercises the plugin test scene, the scene hook and the AndroidSave helper against the Host
 * simulation. Tests advance frames, click buttons and run simulated time through Host, then check
 * Console output captured in a StringWriter, PlayerPrefs, and PluginManager's cloud slots.
 * StoredSave is a class fixture built once before the CloudSaveTests, so a save written to
 * PlayerPrefs is already there when AndroidSave is first used. AndroidSave state lasts for the
 * whole process, so each cloud test signs out at its end and removes keys it added.
 */
using System;
using System.IO;
using System.Linq;
using TapjoyUnity.Internal;
using UnityEngine;
using Xunit;

public class PluginTests
{
    [Fact]
    public void ThePluginTestScreenShowsAVideoWhenReady()
    {
        // Console is redirected so the lines the scene prints can be asserted as text.
        var log = new StringWriter();
        Console.SetOut(log);
        PMTestScene.Load();
        // One frame lets the scene report readiness before the checks.
        Host.Frame();
        Assert.Contains("PM IS READY", log.ToString());
        Assert.Contains(Host.Objects, o => o.name == "Cube");
        Host.Click("Show wideo");
        // Two frames pass before the reward line is checked.
        Host.Frame();
        Host.Frame();
        Assert.Contains("EARN FROM VIDEO 1", log.ToString());

        // With videos unavailable the same button must log the failure within 0.1 seconds of
        // simulated time. The flag is restored before the assertion, so a failed assert cannot
        // leave it off for other tests.
        PluginManager.VideoAvailable = false;
        Host.Click("Show wideo");
        Host.Run(0.1f);
        PluginManager.VideoAvailable = true;
        Assert.Contains("FAIL WATICHIN VIDEO", log.ToString());
    }

    [Fact]
    public void TheSceneHookHandsSceneEventsToTheAdSdkOnce()
    {
        // Starting twice must still give a single "scene loaded 'Game'" line, so the hook hands
        // scene events on only once.
        Play.Start();
        Play.Start();
        Assert.True(ApiBindingAndroid.Installed);
        Assert.Single(Play.Log.ToString().Split('\n'), l => l.Contains("scene loaded 'Game'"));
        Assert.Contains("scene unloaded 'Game'", Play.Log.ToString());
        Assert.Equal(1, UnityDependency.sceneCount());
        Assert.Equal("Game", UnityDependency.GetActiveScene().name);
        Assert.True(UnityDependency.GetSceneAt(0).isValid);
        // A Vector3 is expected to serialize as an object with x, y and z fields.
        Assert.Equal("{\"x\":1,\"y\":2,\"z\":3}", UnityDependency.ToJson(new Vector3(1, 2, 3)));
    }
}

/// <summary>
/// A save stored by an earlier run is in PlayerPrefs before the helper is first used.
/// </summary>
public class StoredSave
{
    public readonly int loadedCoins;
    public int loads;

    public StoredSave()
    {
        // A fresh temp file per fixture keeps these PlayerPrefs writes apart from other runs.
        PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "save-tests-" + Guid.NewGuid() + ".json");
        PlayerPrefs.SetString("AndroidSave", "{\"coins\":7}");
        // The handler is set before the first AndroidSave call, so the load that call starts is
        // counted in loads.
        PM.CloudSave.LoadCompleteHandler = () => loads++;
        // This first read loads the stored save, so 7 is expected.
        loadedCoins = AndroidSave.GetInt("coins", 0);
    }
}

// AndroidSave keeps its state for the whole process; each test starts and ends signed out.
public class CloudSaveTests : IClassFixture<StoredSave>
{
    private readonly StoredSave stored;
    private readonly StringWriter log = new StringWriter();

    public CloudSaveTests(StoredSave stored)
    {
        this.stored = stored;
        // xUnit builds a new instance per test, so each test's toast checks see only its own log.
        Console.SetOut(log);
        Host.LoadScene("Empty", () => { });
    }

    private static void Cloud(string json)
    {
        // Writes raw JSON into the "cloudsave" slot as if another device had saved it, then
        // advances a frame.
        PluginManager.SaveGame("cloudsave", SomeUtils.GetBytes(json));
        Host.Frame();
    }

    private static string CloudJson()
    {
        var data = PluginManager.CloudData("cloudsave");
        // Null means no cloud save exists, as after ResetAllValues.
        return data == null ? null : SomeUtils.GetString(data);
    }

    private static void SignIn(string player)
    {
        PluginManager.SignIn(player);
        Host.Frame();
    }

    private static void Reload()
    {
        AndroidSave.LoadFromCloud();
        Host.Frame();
    }

    [Fact]
    public void OfflineValuesAreKeptInPlayerPrefsAndLoadedAtStart()
    {
        Assert.Equal(7, stored.loadedCoins);
        Assert.True(stored.loads > 0);
        // Setting and removing "gone" shows removed keys are left out of the stored JSON, which
        // keeps the order coins, name, volume.
        AndroidSave.SetInt("coins", 8);
        AndroidSave.SetString("name", "ann");
        AndroidSave.SetFloat("volume", 0.5f);
        AndroidSave.SetInt("gone", 1);
        AndroidSave.RemoveKey("gone");
        AndroidSave.Synchronize();
        Assert.Equal("{\"coins\":8,\"name\":\"ann\",\"volume\":0.5}", PlayerPrefs.GetString("AndroidSave"));
        Assert.Equal("ann", AndroidSave.GetString("name", ""));
        Assert.Equal(0.5f, AndroidSave.GetFloat("volume", 1f));
        Assert.Equal(-1, AndroidSave.GetInt("gone", -1));
    }

    [Fact]
    public void MissingOrUnparsableKeysGiveTheDefault()
    {
        AndroidSave.SetString("word", "abc");
        // "abc" does not parse as a number, so both typed getters return the caller's default.
        Assert.Equal(4, AndroidSave.GetInt("word", 4));
        Assert.Equal(2.5f, AndroidSave.GetFloat("word", 2.5f));
        Assert.Equal(3, AndroidSave.GetInt("missing", 3));
        Assert.Equal("x", AndroidSave.GetString("missing", "x"));
        AndroidSave.RemoveKey("word");
    }

    [Fact]
    public void SignInMergesTheCloudAndSynchronizeUploads()
    {
        AndroidSave.SetInt("coins", 3);
        // Signing in downloads the cloud, but ann has no cloud save yet, so the local 3 coins
        // survive.
        SignIn("ann");
        Assert.Contains("Toast: Successful download data from Cloud", log.ToString());
        Assert.Equal(3, AndroidSave.GetInt("coins", 0));
        AndroidSave.SetInt("coins", 4);
        AndroidSave.SetInt("gone", 1);
        AndroidSave.RemoveKey("gone");
        AndroidSave.Synchronize();
        Host.Frame();
        Assert.Contains("\"coins\":4", CloudJson());
        // Uploads carry a lastSave stamp, which the merges below compare.
        Assert.Contains("\"lastSave\"", CloudJson());
        Assert.Equal(-1, AndroidSave.GetInt("gone", -1));
        Assert.DoesNotContain("gone", CloudJson());

        // Signing out clears local values and leaves "{}" in PlayerPrefs. Signing in again
        // restores ann's cloud value 4 over the local 1.
        PluginManager.SignOut();
        Assert.Equal(0, AndroidSave.GetInt("coins", 0));
        Assert.Equal("{}", PlayerPrefs.GetString("AndroidSave"));
        AndroidSave.SetInt("coins", 1);
        SignIn("ann");
        Assert.Equal(4, AndroidSave.GetInt("coins", 0));
        PluginManager.SignOut();
    }

    [Fact]
    public void TheNewerSaveWinsForTheSameAccountAndTheCloudForAnother()
    {
        SignIn("cid");
        AndroidSave.SetInt("coins", 5);
        AndroidSave.Synchronize();
        Host.Frame();

        // Same account: a cloud save dated a day ahead is newer, so 9 replaces the local 5.
        Cloud("{\"coins\":9,\"lastSave\":\"" + DateTime.Now.AddDays(1) + "\"}");
        Reload();
        Assert.Equal(9, AndroidSave.GetInt("coins", 0));

        // An older cloud save is ignored, keeping 9.
        Cloud("{\"coins\":2,\"lastSave\":\"" + new DateTime(2000, 1, 1) + "\"}");
        Reload();
        Assert.Equal(9, AndroidSave.GetInt("coins", 0));

        // Without lastSave the download is reported as corrupted and local values stay.
        Cloud("{\"coins\":2}");
        Reload();
        Assert.Equal(9, AndroidSave.GetInt("coins", 0));
        Assert.Contains("Toast: Download Data Corrupted", log.ToString());

        // A save that is not a dictionary fails the download and leaves the next one free to run.
        Cloud("[2]");
        Reload();
        Assert.Contains("Toast: Download from Cloud fail", log.ToString());
        Assert.Equal(9, AndroidSave.GetInt("coins", 0));
        // A save two days ahead is newer than the local one, so 8 replaces 9.
        Cloud("{\"coins\":8,\"lastSave\":\"" + DateTime.Now.AddDays(2) + "\"}");
        Reload();
        Assert.Equal(8, AndroidSave.GetInt("coins", 0));

        // For another account the cloud wins even without lastSave: 6 replaces 8.
        PluginManager.SignIn("dan");
        Cloud("{\"coins\":6}");
        Reload();
        Assert.Equal(6, AndroidSave.GetInt("coins", 0));
        PluginManager.SignOut();

        // A new account with no cloud save keeps the local 1.
        AndroidSave.SetInt("coins", 1);
        SignIn("gus");
        Assert.Equal(1, AndroidSave.GetInt("coins", 0));
        PluginManager.SignOut();
    }

    [Fact]
    public void ASynchronizeDuringAnUploadQueuesExactlyOneMore()
    {
        SignIn("eve");
        int uploads = 0;
        Action counted = () => uploads++;
        PluginManager.SaveCloudSuccessEvent += counted;
        // The first Synchronize starts an upload. The two calls made during it collapse into one
        // queued upload, giving two uploads in all, and the last one carries coins 2.
        AndroidSave.Synchronize();
        AndroidSave.SetInt("coins", 1);
        AndroidSave.Synchronize();
        AndroidSave.SetInt("coins", 2);
        AndroidSave.Synchronize();
        Host.Run(0.2f);
        PluginManager.SaveCloudSuccessEvent -= counted;
        Assert.Equal(2, uploads);
        Assert.Contains("\"coins\":2", CloudJson());
        PluginManager.SignOut();
    }

    [Fact]
    public void ResetAllValuesDeletesTheCloudSaveAndAFailedDownloadStaysOffline()
    {
        SignIn("fay");
        AndroidSave.SetInt("coins", 1);
        AndroidSave.Synchronize();
        Host.Frame();
        Assert.NotNull(CloudJson());
        // Clears the local values and deletes the cloud slot.
        AndroidSave.ResetAllValues();
        Assert.Null(CloudJson());
        Assert.Equal(0, AndroidSave.GetInt("coins", 0));
        PluginManager.SignOut();

        AndroidSave.SetInt("coins", 3);
        // Signed out, the download fails and the local 3 stays.
        Reload();
        Assert.Contains("Toast: Download from Cloud fail", log.ToString());
        Assert.Equal(3, AndroidSave.GetInt("coins", 0));
        AndroidSave.RemoveKey("coins");
    }
}

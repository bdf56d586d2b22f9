/*
 * Keeps game settings as key-value pairs in two dictionaries: offLineDict, stored as JSON in
 * PlayerPrefs, and onLineDict, the copy uploaded to and downloaded from the cloud save slot.
 * offLineMode picks which dictionary the Set, Get and RemoveKey calls use. It is cleared once a
 * cloud download has been merged and set again on logout. A sign-in starts a download, and
 * HandleLogIn merges the result with the local data by account name and lastSave stamp, then
 * raises LoadComplete. Synchronize writes the local copy to PlayerPrefs and, when online, uploads
 * onLineDict, queuing one follow-up upload if another is still running.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using MiniJSON;
using PM;
using PM.Utils;

/// <summary>
/// Class saves settings locally and to the Android cloud save
/// </summary>
public static class AndroidSave
{
	/// <summary>
	/// Set once a cloud download has been merged. Until then Synchronize neither stamps the offline
	/// data nor uploads.
	/// </summary>
	private static bool alreadyDownloadFromCloud = false;
	/// <summary>
	/// True from the start of an upload until its success or failure handler runs.
	/// </summary>
	private static bool isCloudSaveWorking = false;
	/// <summary>
	/// Keeps Synchronize from subscribing HandleSecondCloudSave more than once while an upload is
	/// running.
	/// </summary>
	private static bool isNextSyncInQueue = false;

	/// <summary>
	/// True until HandleLogIn finishes, so reads and writes go to offLineDict until then.
	/// </summary>
	private static bool offLineMode = true;
	private static string SaveName = "cloudsave";
	/// <summary>
	/// Guards LoadFromCloud against starting a second download while one is pending.
	/// </summary>
	private static bool isLoadingFromCloud = false;

	/// <summary>
	/// Class constructor
	/// </summary>
	static AndroidSave ()
	{
		// PrefsLoad must run first because lastSave is read from the loaded local data. A missing
		// or unparsable stamp becomes tick 0, so any dated cloud save wins the comparison in
		// HandleLogIn.
		PrefsLoad();
		// Names the account whose data the local copy holds. An empty name means no account has
		// been merged on this device.
		accName = PlayerPrefs.GetString("accName", string.Empty);
		if (!(DateTime.TryParse(offLineDict.ContainsKey("lastSave")?offLineDict["lastSave"].ToString():string.Empty, out lastSave)))
		{
			lastSave = new DateTime(0);
		}

		// Subscribed before the sign-in check. LoadFromCloud unsubscribes itself, so an immediate
		// load here also removes this subscription.
		PluginManager.LoginInGCSuccessfullEvent += LoadFromCloud;
		if (PluginManager.IsPluginManagerReady  && PluginManager.GameCenterIsSignedIn())
		{
			LoadFromCloud ();
		}

		PluginManager.LoggedOutGC += OffLineSaveGame;
	}
	private static string accName=string.Empty;
	private static DateTime lastSave;
	/// <summary>
	/// Chooses which copy wins and copies it into the other dictionary. With no stored account,
	/// cloud data wins unless the cloud is empty. With a stored account, an empty cloud takes the
	/// local data, and a different account's cloud replaces the local data. For the same account
	/// the later lastSave wins, and ties go to the device. Example: device 12:00 and cloud 11:30
	/// give CompareTo 1, so onLineDict gets the device data.
	/// </summary>
	private static void HandleLogIn()
	{	                
		//saved data
		if (accName == string.Empty)
		{
			accName = PluginManager.GetGameCenterPlayerName();
			PlayerPrefs.SetString("accName", accName);
			//log in first time
			if (onLineDict.Count == 0) 
			{
				onLineDict = offLineDict.ToDictionary (entry => entry.Key, 
					entry => entry.Value);
			}
			else
			{
				//use cloud data
				offLineDict.Clear();
				offLineDict = onLineDict.ToDictionary (entry => entry.Key, 
					entry => entry.Value);
			}
		}
		else
		{
			if (onLineDict.Count == 0) 
			{
				onLineDict = offLineDict.ToDictionary (entry => entry.Key, 
					entry => entry.Value);
			} 
			else 
			{
				if (accName != PluginManager.GetGameCenterPlayerName()) 
				{
					accName = PluginManager.GetGameCenterPlayerName();
					PlayerPrefs.SetString("accName", accName);
					offLineDict.Clear();
					offLineDict = onLineDict.ToDictionary (entry => entry.Key, 
						entry => entry.Value);
				} 
				else 
				{
					try 
					{
						DateTime cloudSave;
						// A missing cloud stamp throws KeyNotFoundException and lands in the
						// catch. An unparsable one leaves cloudSave at DateTime.MinValue, so the
						// device copy wins.
						DateTime.TryParse (onLineDict ["lastSave"].ToString (), out cloudSave);
						PM.Utils.PMLogger.Log ("Cloud " + cloudSave + " Device " + lastSave);
						if (lastSave.CompareTo (cloudSave) >= 0) {
							onLineDict = offLineDict.ToDictionary (entry => entry.Key,
								entry => entry.Value);
						} else {
							offLineDict = onLineDict.ToDictionary (entry => entry.Key,
								entry => entry.Value);
						}
					} catch (Exception e) {
						EtceteraAndroid.showToast("Download Data Corrupted", false);
						Debug.LogError ("Save corrupted " + e.Message);
						//data corrupted
						onLineDict = offLineDict.ToDictionary (entry => entry.Key,
							entry => entry.Value);
					}
				}
			}
		}
		EtceteraAndroid.showToast("Successful download data from Cloud", true);
		alreadyDownloadFromCloud = true;
		isLoadingFromCloud = false;
		// From here on, Set, Get and Synchronize work on onLineDict.
		offLineMode = false;
		LoadComplete ();
	}

	private static void PrefsLoad()
	{		
		// The "null" default means nothing is stored yet; offLineDict then stays empty and
		// LoadComplete is not raised.
		if (PlayerPrefs.GetString("AndroidSave", "null")!="null")
		{			
			offLineDict = Json.Deserialize(PlayerPrefs.GetString("AndroidSave")) as Dictionary<string, object>;
			if(PMLogger.DEBUG)
			{
				Debug.Log("#AS Download OffLine"+offLineDict.Count+"Items");
				foreach(var item in offLineDict)
				{
					Debug.Log("Key: "+item.Key+" Value "+item.Value);
				}
			}
			LoadComplete();
		}		
	}

	private static void OffLineSaveGame()
	{
		// Without cloud save enabled, a logout changes nothing.
		if (!AndroidGameCenterProvider.IsCloudSaveEnabled)
		{
			return;
		}
		// Re-subscribed so the next sign-in downloads again.
		PluginManager.LoginInGCSuccessfullEvent += LoadFromCloud;
		offLineMode = true;
		alreadyDownloadFromCloud = false;
		accName = string.Empty;
		PlayerPrefs.SetString("accName", accName);
		// The local data is wiped. Synchronize then writes the empty dictionary to PlayerPrefs
		// without a stamp, since alreadyDownloadFromCloud was just cleared.
		offLineDict.Clear ();
		LoadComplete();
		Synchronize();
	}

	public static void LoadFromCloud()
	{
		if (AndroidGameCenterProvider.IsCloudSaveEnabled)
		{
			if (!PluginManager.isAmazonBuild () && !isLoadingFromCloud) 
			{
				EtceteraAndroid.showToast ("Start download data from Cloud", true);
				isLoadingFromCloud = true;
				StartLoadFromCloud ();
			}
		}
		// Removed whether or not a download started, so each subscription triggers at most one
		// call.
		PluginManager.LoginInGCSuccessfullEvent -= LoadFromCloud;
	}

	private static void StartLoadFromCloud()
	{	
		try
		{			
			// Both handlers are attached before the request, and whichever one runs detaches both.
			PluginManager.LoadCloudSuccessEvent += HandleLoadCloudSaveSuccess;				
			PluginManager.LoadCloudFailEvent += HandleLoadCloudSaveFail;
			PluginManager.LoadGameData (SaveName);				
		}
		catch(Exception)
		{
			HandleLoadCloudSaveFail();
		}
	}
	private static void HandleLoadCloudSaveSuccess(byte[] t)
	{			
		PluginManager.LoadCloudSuccessEvent -= HandleLoadCloudSaveSuccess;	
		PluginManager.LoadCloudFailEvent -= HandleLoadCloudSaveFail;	
		// A null payload counts as a failed download, while an empty array is treated as a missing
		// save.
		if (t != null)
		{
			if (t.Length > 0)
			{
				// Parse errors, including the FormatException from handleLoadCloud, are handled as
				// a normal download failure.
				try
				{					
					handleLoadCloud (t);				
				}
				catch (Exception e)
				{
					Debug.LogError ("##CLOUD: LoadFromCloudEndSuccess Process data error! " + e.Message);
					HandleLoadCloudSaveFail ();
				}
			}
			else
			{
				// An empty payload means no cloud save exists yet. onLineDict is emptied of an
				// earlier account's data, so HandleLogIn uploads the local data.
				onLineDict.Clear ();
				HandleLogIn ();
			}
		}
		else 
		{
			Debug.LogError("Error when download data from Cloud!!!");
			HandleLoadCloudSaveFail ();
		}
	}
	/// <summary>
	/// Handle the load cloud.
	/// </summary>
	/// <param name="t">T.</param>
	private static void handleLoadCloud (byte[] t)
	{
		// The bytes are decoded as UTF-16 code units by SomeUtils.GetString, the reverse of
		// handleSaveCloud.
		onLineDict = Json.Deserialize (SomeUtils.GetString (t)) as Dictionary<string, object> ?? throw new FormatException ("The cloud save is not a dictionary");
		if(PMLogger.DEBUG)
		{
			Debug.Log("#AS Download "+onLineDict.Count+"Items");
			foreach(var item in onLineDict)
			{
				Debug.Log("Key: "+item.Key+" Value "+item.Value);
			}
		}
		HandleLogIn ();
	}

	private static void HandleLoadCloudSaveFail()
	{		
		Debug.LogError("##CLOUD: LoadFromCloud HandleLoadCloudSaveFail");				
		EtceteraAndroid.showToast("Download from Cloud fail", true);
		PluginManager.LoadCloudSuccessEvent -= HandleLoadCloudSaveSuccess;	
		PluginManager.LoadCloudFailEvent -= HandleLoadCloudSaveFail;	
		// Clearing the flag lets a later sign-in retry. offLineMode is left as it was.
		isLoadingFromCloud = false;
	}

	/// <summary>
	/// Uploads onLineDict only on non-Amazon builds with a signed-in player. Otherwise it returns
	/// without touching isCloudSaveWorking.
	/// </summary>
	public static void CloudSave()
	{
		if (!PluginManager.isAmazonBuild())
		{
			if (PluginManager.GameCenterIsSignedIn ())
			{
				PluginManager.SaveCloudFailEvent += HandleSaveCloudSaveFail;
				PluginManager.SaveCloudSuccessEvent += HandleSaveCloudSaveSuccess;
				try
				{
					// Set before the call, so a Synchronize arriving during the upload queues a
					// follow-up instead of starting a second upload.
					isCloudSaveWorking = true;
					PluginManager.SaveGame (SaveName, handleSaveCloud ());
				}
				catch(Exception e)
				{
					// Resets isCloudSaveWorking and detaches the handlers subscribed above.
					HandleSaveCloudSaveFail ();
					Debug.LogError ("##CLOUD: CloudSave error! " + e.Message);
				}
			}
		}
	}

	private static void HandleSaveCloudSaveFail()
	{
		if (PMLogger.DEBUG) 
		{
			Debug.LogError ("##CLOUD Didn't save data!");
		}
		PluginManager.SaveCloudFailEvent -= HandleSaveCloudSaveFail;
		PluginManager.SaveCloudSuccessEvent -= HandleSaveCloudSaveSuccess;
		// Also drops the success subscription of a queued follow-up upload.
		PluginManager.SaveCloudSuccessEvent -= HandleSecondCloudSave;
		isCloudSaveWorking = false;
	}

	private static void HandleSaveCloudSaveSuccess()
	{
		PluginManager.SaveCloudFailEvent -= HandleSaveCloudSaveFail;
		PluginManager.SaveCloudSuccessEvent -= HandleSaveCloudSaveSuccess;
		isCloudSaveWorking = false;
	}

	/// <summary>
	/// Subscribed to both outcomes of the running upload, so the queued upload starts whether that
	/// one succeeded or failed. It sends the current onLineDict, including changes made while
	/// waiting.
	/// </summary>
	private static void HandleSecondCloudSave()
	{	
		PluginManager.SaveCloudSuccessEvent -= HandleSecondCloudSave;
		PluginManager.SaveCloudFailEvent -= HandleSecondCloudSave;
		CloudSave();
		isNextSyncInQueue = false;
	}

	/// <summary>
	/// Handle the save cloud.
	/// </summary>
	/// <returns>The save cloud.</returns>
	private static byte[] handleSaveCloud()
	{
		if(PMLogger.DEBUG)
		{
			Debug.Log("#AS Upload "+onLineDict.Count+"Items");
			foreach(var item in onLineDict)
			{
				Debug.Log("Key: "+item.Key+" Value "+item.Value);
			}
		}
		// SomeUtils.GetBytes turns the JSON text into bytes, two per character.
		return SomeUtils.GetBytes(Json.Serialize(onLineDict));
	}

	private static string handleSavePrefs()
	{
		return Json.Serialize(offLineDict);
	}

	public static bool isAvalible = true;

	/// <summary>
	/// Cloud copy, replaced by a new dictionary on each merge and online Synchronize.
	/// </summary>
	static Dictionary<string, object> onLineDict = new Dictionary<string, object>();

	/// <summary>
	/// Local copy, persisted under the PlayerPrefs key AndroidSave.
	/// </summary>
	static Dictionary<string, object> offLineDict = new Dictionary<string, object>();

	/// <summary>
	/// The Set methods write only to the active dictionary. Nothing reaches PlayerPrefs or the
	/// cloud until Synchronize runs.
	/// </summary>
	public static void SetInt(string key, int value)
	{
		if (offLineMode)
		{
			offLineDict[key] = value;
		}
		else
		{			
			onLineDict[key] = value;
		}
	}

	public static void SetString(string key, string value)
	{
		if (offLineMode)
		{
			offLineDict[key] = value;
		}
		else
		{		
			onLineDict[key] = value;
		}
	}

	public static void SetFloat(string key, float value)
	{
		if (offLineMode)
		{
			offLineDict[key] = value;
		} 
		else
		{		
			onLineDict[key] = value;
		}
	}

	public static void RemoveKey(string key)
	{
		// Offline, the key is removed from offLineDict, or from onLineDict if only that one holds
		// it, never from both in one call.
		if (offLineMode)
		{
			if(offLineDict.ContainsKey(key))
			{
				offLineDict.Remove(key);
			}
			else if(onLineDict.ContainsKey(key))
			{
				onLineDict.Remove(key);
			}
		}
		else if(onLineDict.ContainsKey(key))
		{
			onLineDict.Remove(key);
		}
	}

	/// <summary>
	/// Values are read back through ToString and parsed, so any stored type works, including
	/// whatever JSON deserialization produced. A missing key returns defaultValue, as do a null
	/// value and text that does not parse, such as "abc" for GetInt.
	/// </summary>
	public static int GetInt(string key, int defaultValue)
	{
		try
		{	
			if (offLineMode)
			{
				return int.Parse(offLineDict[key].ToString());
			}
			else
			{				
				return int.Parse(onLineDict[key].ToString());
			}			
		}
		catch (KeyNotFoundException)
		{
			PMLogger.Log("Return defoult key because not found key " + key);
			return defaultValue;
		}
		catch (Exception e)
		{
			PMLogger.Log("Cant return value for key " + key + " because " + e.Message);
			return defaultValue;
		}
	}

	public static string GetString(string key, string defaultValue)
	{
		
		try
		{	
			
			if (offLineMode)
			{
				return offLineDict[key].ToString();
			}
			else
			{				
				return onLineDict[key].ToString();
			}
		}
		catch (KeyNotFoundException)
		{
			PMLogger.Log("Return defoult key because not found key " + key);
			return defaultValue; 
		}
		catch (Exception e)
		{
			PMLogger.Log("Cant return value for key " + key + " because " + e.Message);
			return defaultValue;
		}

	}

	public static float GetFloat(string key, float defaultValue)
	{
		try
		{			
			if (offLineMode)
			{
				return float.Parse(offLineDict[key].ToString());
			}
			else
			{			
				return float.Parse(onLineDict[key].ToString());
			}			
		} 
		catch (KeyNotFoundException) 
		{
			PMLogger.Log("Return defoult key because not found key " + key);
			return defaultValue; 
		}
		catch (Exception e)
		{
			PMLogger.Log("Cant return value for key " + key + " because " + e.Message);
			return defaultValue;
		}
	}

	/// <summary>
	/// Offline, only PlayerPrefs is written, and the same holds online before the first download.
	/// Otherwise the online copy is stamped with the current time, mirrored into offLineDict and
	/// uploaded, or the upload is queued if one is running.
	/// </summary>
	public static void Synchronize()
	{
		if (offLineMode) 
		{
			if (alreadyDownloadFromCloud) 
			{
				lastSave = System.DateTime.Now;
				offLineDict["lastSave"] = lastSave.ToString();
			}
			PrefsSave();
		} 
		else
		{
			if (alreadyDownloadFromCloud)
			{
				if (!isCloudSaveWorking) 
				{
					lastSave = System.DateTime.Now;
					onLineDict ["lastSave"] = lastSave.ToString ();					
					offLineDict = onLineDict.ToDictionary (entry => entry.Key, 
						entry => entry.Value);	
					CloudSave ();
				} 
				else 
				{
					offLineDict = onLineDict.ToDictionary (entry => entry.Key, 
							entry => entry.Value);	
					lastSave = System.DateTime.Now;
					// The queued upload sends onLineDict, so it carries the same stamp.
					onLineDict["lastSave"] = offLineDict["lastSave"] = lastSave.ToString();
					// At most one follow-up upload is queued. Later calls only refresh the data it
					// will send.
					if (!isNextSyncInQueue)
					{
						PluginManager.SaveCloudSuccessEvent += HandleSecondCloudSave;
						PluginManager.SaveCloudFailEvent += HandleSecondCloudSave;
					}
					isNextSyncInQueue = true;	
				}
			}
			// Saves the mirrored copy locally regardless of how the upload ends.
			PrefsSave();
		}
	}

	private static void PrefsSave()
	{
		PlayerPrefs.SetString("AndroidSave", handleSavePrefs());		
	}

	/// <summary>
	/// PlayerPrefs keep the old data until the next Synchronize writes the emptied dictionary.
	/// </summary>
	public static void ResetAllValues()
	{
		offLineDict.Clear();
		onLineDict.Clear();
		PluginManager.DeleteGame (SaveName);
	}

	/// <summary>
	/// Notifies PM.CloudSave listeners, if any, after local data loads, after a cloud merge and
	/// after logout.
	/// </summary>
	private static void LoadComplete()
	{
		if (PM.CloudSave.LoadCompleteHandler != null) 
		{
			PM.CloudSave.LoadCompleteHandler();
		}
	}
}

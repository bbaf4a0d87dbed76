using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

using UnityEngine;

using Batch;
using Newtonsoft.Json;

public class PushManager : MonoBehaviour, ICoreManager
{	
	private bool initialized = false;

	private Batch.BatchPlugin batch;

	public string GCMSenderID = string.Empty;

	public string devAndroidAPIKey = string.Empty;
	public string devIOSAPIKey = string.Empty;
	public string liveAndroidAPIKey = string.Empty;
	public string liveIOSAPIKey = string.Empty;

	public string restAndroidKey = string.Empty;
	public string restIOSKey = string.Empty;

	public bool Init()
	{
		if(initialized)
			return true;
		
		if(batch != null)
			return true;
		
		GameObject obj = new GameObject();
		obj.transform.localPosition = Vector3.zero;
		DontDestroyOnLoad(obj);
		
		batch = obj.AddComponent<Batch.BatchPlugin>();
		
		return true;
	}
	
	void Start()
	{
		Batch.Config BatchPluginConfig = new Batch.Config();

		batch.Push.GCMSenderID = GCMSenderID;

		BatchPluginConfig.AndroidAPIKey = GetAndroidAPIKey();

		batch.Push.Setup();

		batch.StartPlugin(BatchPluginConfig); 
		
		RegisterForNotifications();
		initialized = true;
	}
	
	private void RegisterForNotifications ()
	{
	}
	
	public void SetUserID(string id)
	{
		if(!initialized)
			return;
		
		Batch.UserProfile profile = batch.DefaultUserProfile;
		profile.CustomUserID = id;
	}

	public void BlockRemoteNotifications()
	{
		if(!initialized)
			return;
		
		batch.Push.AndroidNotificationTypes = Batch.AndroidNotificationType.None;
		batch.Push.IOSNotificationTypes = Batch.IOSNotificationType.None;
	}
	
	public void UnBlockRemoteNotifications()
	{
		if(!initialized)
			return;
		
		batch.Push.AndroidNotificationTypes = Batch.AndroidNotificationType.Vibrate | Batch.AndroidNotificationType.Sound |
			Batch.AndroidNotificationType.Badge | Batch.AndroidNotificationType.Light;
		
		batch.Push.IOSNotificationTypes = Batch.IOSNotificationType.Sound | Batch.IOSNotificationType.Alert;
	}


	public void SendRemoteNotification(string targetFBID, string iconURL, string title, string text)
	{
		
		#if (UNITY_EDITOR)
		#elif (UNITY_ANDROID)

		if(!InstancesManager.Settings.useRemoteNotifications)
			return;

		if(!initialized)
			return;

		StartCoroutine(SendPush(
			restAndroidKey, 
			GetAndroidAPIKey(), 
			targetFBID, iconURL, title, text));
		
		StartCoroutine(SendPush(
			restIOSKey, 
			GetiOSAPIKey(), 
			targetFBID, null, title, text));
#endif
		
	}
	
	private IEnumerator SendPush(string restKey, string apiKey, string dstID, string iconURL, string title, string text)
	{
		Dictionary<string,string> headers = new Dictionary<string,string>();
		
		headers.Add("Content-Type", "application/json");
		headers.Add("X-Authorization", restKey);

		string json = "{\"group_id\":\"Gifts\",\"recipients\":{\"custom_ids\": [" + JsonConvert.ToString(dstID) + "]}," + 
			(string.IsNullOrEmpty(iconURL) ? string.Empty : ("\"media\":{\"icon\":" + JsonConvert.ToString(iconURL) + "},")) +
			"\"message\":{\"title\":" + JsonConvert.ToString(title) + ",\"body\":" + JsonConvert.ToString(text) + "}}";

		Debug.Log("Push Data: " + json);

		string url = "https://api.batch.com/1.1/" + apiKey + "/transactional/send";
		Debug.Log("Push URL: " + url);
		
		WWW www = new WWW(url, Encoding.UTF8.GetBytes(json), headers);
		
		yield return www;
		
		if(www.error != null)
		{
			Debug.Log(www.error + "\nFor URL: " + url);
		}
		else
		{
			Debug.Log(www.text + "\nFor URL: " + url);
		}
	}

	private string GetAndroidAPIKey()
	{
		return liveAndroidAPIKey;
	}
	
	private string GetiOSAPIKey()
	{
        return liveIOSAPIKey;
    }


    public void SendNotification(int id, float delay, string title, string message)
    {
        SendNotification(id, delay, title, message, Color.green, false, string.Empty, true, true, "app_icon");
    }

    public void SendNotification(int id, float delay, string title, string message, string soundName)
    {
        SendNotification(id, delay, title, message, Color.green, true, soundName, true, true, "app_icon");
    }

	public void SendNotification(int id, float delay, string title, string message, Color32 bgColor, bool sound = true, string soundName = "", bool vibrate = true, bool lights = true, string bigIcon = "app_icon")
	{
        #if (UNITY_EDITOR)
        #elif (UNITY_ANDROID)

        if (!InstancesManager.Settings.useLocalNotifications)
			return;

        AndroidLocalNotification.SendNotification(id, Mathf.RoundToInt(delay), title, message, bgColor, sound, vibrate, lights, bigIcon);
		#endif
	}

	public void CancelAllNotifications()
	{
        #if (UNITY_EDITOR)
        #elif (UNITY_ANDROID)

        AndroidLocalNotification.CancelAll();
		#endif
	}
}

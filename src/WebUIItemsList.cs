using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of web items: a text file with one item address a line. Load reads the list and, when
/// asked, each item's description; OnDataReady follows on the next frame, as a download ends after
/// its caller has gone on.
/// </summary>
public class WebUIItemsList
{
    public Action OnDataReady;

    private readonly List<KeyValuePair<string, WebUIItemDescription>> urls = new List<KeyValuePair<string, WebUIItemDescription>>();

    /// <summary>
    /// The items' addresses with their descriptions (null when not loaded or unreadable).
    /// </summary>
    public List<KeyValuePair<string, WebUIItemDescription>> Urls
    {
        get { return urls; }
    }

    public void Load(string url, bool loadDescriptions)
    {
        urls.Clear();
        var list = new WWW(url);
        if (string.IsNullOrEmpty(list.error))
        {
            foreach (string line in list.text.Split('\n'))
            {
                string itemUrl = line.Trim();
                if (itemUrl.Length == 0 || itemUrl.StartsWith("#"))
                    continue;
                WebUIItemDescription description = null;
                if (loadDescriptions)
                {
                    var item = new WWW(itemUrl);
                    if (!string.IsNullOrEmpty(item.error))
                        continue;
                    description = Deserialize(item.text);
                    if (description == null)
                        continue;
                }
                urls.Add(new KeyValuePair<string, WebUIItemDescription>(itemUrl, description));
            }
        }
        else
            Debug.Log("WebUIItemsList: " + url + ": " + list.error);
        InstancesManager.OnUpdate -= RaiseDataReady;
        InstancesManager.OnUpdate += RaiseDataReady;
    }

    private void RaiseDataReady()
    {
        InstancesManager.OnUpdate -= RaiseDataReady;
        if (OnDataReady != null)
            OnDataReady();
    }

    protected virtual WebUIItemDescription Deserialize(string data)
    {
        return Serialization.DeSerializeFromData<WebUIItemDescription>(data);
    }
}

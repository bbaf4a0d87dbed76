using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A UI item whose look and data come from the web (a pack offer, a banner). Init takes the item's
/// address and description (read from the address when none is given), builds the objects the
/// description names under this object, lets the subclass wire them (InitUIElements) and raises
/// OnReady. With asyncDownload the work is done over the next frame.
/// </summary>
public class WebUIItem : MonoBehaviourEx
{
    public event Action<WebUIItem> OnReady;

    public bool asyncDownload = true;

    private WebUIItemDescription description;

    public virtual WebUIItemDescription Description
    {
        get { return description; }
        set { description = value; }
    }

    public void Init(string url, WebUIItemDescription description)
    {
        if (asyncDownload && gameObject.activeInHierarchy)
            StartCoroutine(InitDelayed(url, description));
        else
            InitNow(url, description);
    }

    private IEnumerator InitDelayed(string url, WebUIItemDescription description)
    {
        yield return null;
        InitNow(url, description);
    }

    private void InitNow(string url, WebUIItemDescription description)
    {
        if (description == null)
        {
            var www = new WWW(url);
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("WebUIItem: " + url + ": " + www.error);
                return;
            }
            string text = www.text.TrimStart();
            description = text.StartsWith("{") ? Deserialize(text) : Deserialize(www.bytes);
        }
        Description = description;
        if (Description.GUIDescription != null)
            Description.GUIDescription.Build(transform);
        InitUIElements();
        if (OnReady != null)
            OnReady(this);
    }

    protected virtual WebUIItemDescription Deserialize(string data)
    {
        return Serialization.DeSerializeFromData<WebUIItemDescription>(data);
    }

    protected virtual WebUIItemDescription Deserialize(byte[] data)
    {
        return Serialization.DeSerializeBSONFromData<WebUIItemDescription>(data);
    }

    /// <summary>
    /// The factory describing this item's components when its look is scanned.
    /// </summary>
    protected virtual DynamicComponentFactory GetComponentFactory()
    {
        return new DynamicComponentFactory();
    }

    protected virtual void InitUIElements()
    {
    }
}

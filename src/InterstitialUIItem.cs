/*
 * Displays an interstitial banner's downloaded content. It pins a close button to the top-right
 * corner and forwards clicks on the generated content to the owning InterstitialView. Descriptions
 * can arrive as BSON bytes or as text, and both become an InterstitialDescription.
 */
using UnityEngine;
using Newtonsoft.Json;


public class InterstitialUIItem : WebUIItem
{
	[JsonIgnore]
	public UISprite closeButton;
	
	public InterstitialDescription description = new InterstitialDescription();
	
	public InterstitialUIItem()
	{
		asyncDownload = false;
	}
	
	public override WebUIItemDescription Description
	{
		get
		{
			return description;
		}
		set
		{
			description = value as InterstitialDescription;
		}
	}
	
	protected override WebUIItemDescription Deserialize(byte[] data)
	{
		return Serialization.DeSerializeBSONFromData<InterstitialDescription>(data);
	}

	protected override WebUIItemDescription Deserialize(string data)
	{
		return Serialization.DeSerializeFromData<InterstitialDescription>(data);
	}
	
	protected override void InitUIElements()
	{
		UIWidget.autoResizeBoxCollider = true;
		UIWidget.ResizeCollider();
		
		// Each anchor is relative 1 to this transform (its right or top edge), offset by half the
		// button's size, so the button is centred on the corner; for example, a 40-wide button
		// spans from 20 left to 20 right of the right edge.
		closeButton.leftAnchor.target = transform;
		closeButton.leftAnchor.relative = 1;
		closeButton.leftAnchor.absolute = -closeButton.width / 2;
		
		closeButton.rightAnchor.target = transform;
		closeButton.rightAnchor.relative = 1;
		closeButton.rightAnchor.absolute = closeButton.width / 2;
		
		closeButton.bottomAnchor.target = transform;
		closeButton.bottomAnchor.relative = 1;
		closeButton.bottomAnchor.absolute = -closeButton.height / 2;
		
		closeButton.topAnchor.target = transform;
		closeButton.topAnchor.relative = 1;
		closeButton.topAnchor.absolute = closeButton.height / 2;
		
		// Anchors refresh every frame, so the button follows the banner if it resizes.
		closeButton.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
		
		var evTrigger = description.GUIDescription.GeneratedObj.AddComponent<UIEventTrigger>();
		evTrigger.onClick.Add(new EventDelegate(OnClicked));
	}
	
	private void OnClicked()
	{
		(ViewController as InterstitialView).OnBannerClicked();
	}
}

/*
 * Shows one friend's avatar, name and check box in a list and reports check changes to OnChecked
 * subscribers. Init can be called again on the same item to show another friend: it first drops
 * the previous friend's image subscription, and OnDestroy drops the current one.
 */
using UnityEngine;
using System;


public class FriendItem : MonoBehaviourEx
{
    public event Action<FriendItem, bool> OnChecked;
	
	public UITexture avatar;
	
	public UILabel nameText;
	
	public UIToggle checkBox;
	
	[NonSerialized]
    public SocialManager.Friend model;
	
	protected bool viewIsFullyInitialized = false;
	
	/// <summary>
	/// Captured from the avatar on the first Init and put back before each friend's picture
	/// arrives.
	/// </summary>
	protected Texture defaultImage = null;
	
	public bool IsChecked
	{
		get
		{
			return checkBox.value;
		}
		set
		{
			checkBox.value = value;
		}
	}
	
    public void Init(SocialManager.Friend friendModel, bool isChecked)
	{
		if (defaultImage == null)
		{
			defaultImage = avatar.mainTexture;
		}
		if (model != null)
		{
			model.OnImageLoaded -= OnAvatarLoaded;
		}
		model = friendModel;
		name = friendModel.Name;
		nameText.text = model.Name;
		checkBox.value = isChecked;
		avatar.mainTexture = defaultImage;
		
		if (model.Image != null)
		{
			OnAvatarLoaded(model);
		}
		else
		{
			model.OnImageLoaded += OnAvatarLoaded;
			model.GetImage();
		}
	}

	public void OnCheckedClicked()
	{
		// Until OnViewInitialized runs, toggling plays no sound and raises no event.
		if (!viewIsFullyInitialized) return;
		InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "tap");
		
		if (OnChecked != null)
		{
			OnChecked(this, IsChecked);
		}
	}
	
	public void OnViewInitialized()
	{
		viewIsFullyInitialized = true;
	}
	
	private void OnAvatarLoaded(SocialManager.Friend friend)
	{
		friend.OnImageLoaded -= OnAvatarLoaded;
		// The ID check drops a late picture for a friend this item no longer shows.
		if (avatar != null && model != null && model.ID == friend.ID && friend.Image != null)
		{
			avatar.mainTexture = friend.UseImage(avatar.gameObject);
		}
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (model != null)
		{
			model.OnImageLoaded -= OnAvatarLoaded;
		}
	}
}

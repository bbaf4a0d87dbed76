/*
 * Gift request payload that carries a bonus type and an answer flag, written as "Type;flag" text
 * and parsed back, resetting both fields on failure.
 */
using System;
using UnityEngine;

public class MagicPetalsGiftRequestData : SocialManager.GiftRequestData
{
	protected BonusType requestType = BonusType.None;

	public MagicPetalsGiftRequestData()
	{
	}

	public MagicPetalsGiftRequestData(BonusType type)
	{
		requestType = type;
	}

	public BonusType RequestType
	{
		get
		{
			return requestType;
		}
	}

	public override object Clone()
	{
		return new MagicPetalsGiftRequestData()
		{
			requestType = requestType,
			IsAnswer = IsAnswer
		};
	}

	public override bool InitFromData(string data)
	{
		// Example: "None;True" splits into two parts; a string with no second part throws on
		// parts[1] and falls through to the reset below.
		var parts = data.Split(';');
		try
		{
			requestType = (BonusType)Enum.Parse(typeof(BonusType), parts[0]);
			IsAnswer = bool.Parse(parts[1]);
			return true;
		}
		catch (Exception) { }
		// On any parse failure both fields go back to their defaults, so a half-parsed value is
		// never kept.
		requestType = BonusType.None;
		IsAnswer = false;
		return false;
	}

	public override string ToString()
	{
		return requestType.ToString() + ";" + IsAnswer.ToString();
	}
}

/// <summary>
/// Builds bonus sprite names and localization keys from enum names. UnlockKey gets one icon for
/// every sprite type, and Crystals gets its own names for UIBuy and UIList. Any other case joins a
/// prefix for the BonusSpriteType with the bonus name, so Board with Crystals gives
/// "BonusFieldCrystals". The localized getters pass the keys built by the matching ID methods to
/// LocalizationManager.
/// </summary>
public static class BonusHelper
{
	public enum BonusSpriteType
	{
		UIBuy,
		UIList,
		Game,
		Board
	}

	public static string GetBonusSprite(BonusType bonus, BonusSpriteType type)
	{
		if (bonus == BonusType.UnlockKey)
		{
			return "UnlockKey_icon";
		}
		switch (type)
		{
		case BonusSpriteType.UIBuy:
			if (bonus == BonusType.Crystals)
			{
				return "Cristal";
			}
			return "Buy" + bonus.ToString();
		case BonusSpriteType.UIList:
			return (bonus != BonusType.Crystals) ? ("Bonus" + bonus.ToString() + "_normal") : "Crystal_reward";
		case BonusSpriteType.Game:
			return "Bonus" + bonus.ToString();
		case BonusSpriteType.Board:
			return "BonusField" + bonus.ToString();
		default:
			return null;
		}
	}

	public static string GetLocalizedNameID(BonusType type)
	{
		return "ID_Text_Bonus_" + type.ToString();
	}

	public static string GetLocalizedName(BonusType type)
	{
		return LocalizationManager.GetLocalizedString(BonusHelper.GetLocalizedNameID(type), true);
	}

	public static string GetLocalizedDescriptionID(BonusType type)
	{
		return "ID_Text_Bonus_Description_" + type.ToString();
	}

	public static string GetLocalizedDescription(BonusType type)
	{
		return LocalizationManager.GetLocalizedString(BonusHelper.GetLocalizedDescriptionID(type), true);
	}
}

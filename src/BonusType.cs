/// <summary>
/// Every bonus, booster and reward item of the game. Sprite names ("Bonus<Type>", "Buy<Type>",
/// "BonusField<Type>") and localization keys ("ID_Text_Bonus_<Type>") are built from the names.
/// </summary>
public enum BonusType
{
    None,
    Bomb,
    MagicBall,
    Hameleon,
    Laser,
    Carousel,
    AdditionalSteps,
    AdditionalStepsOnStart,
    RocketOnStart,
    UnfreezeSmall,
    UnfreezeBig,
    Crystals,
    Life,
    UnlockKey
}

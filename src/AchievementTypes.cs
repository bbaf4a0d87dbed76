/// <summary>
/// Every achievement of the game. The localization key ("ID_Text_Achieve_Description_<Type>") and
/// the shared image ("Achievements/<Type>.png") are built from the names.
/// </summary>
public enum AchievementTypes
{
    Icebreaker,
    BounceFairy,
    FloristMagenta,
    FloristYellow,
    FloristBlue,
    FloristRed,
    FloristWhite,
    MagicBaller,
    Rescuer,
    Zeus,
    AntiSniper,
    SuperSniper,
    QuickShooter,
    Dexterous,
    SharpEye,
    Precise,
    Champion,
    ManOfPrinciple,
    Invicible,
    IronNerves,
    Seal,
    Diligent,
    KindSoul,
    ShareMaker,
    Collector,
    KeysCollector,
    StarCollector
}

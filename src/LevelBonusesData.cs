/*
 * A lazily created single instance holds the list of bonus types for the level. Add skips types
 * already present and Remove skips types that are absent, so each type appears at most once.
 */
using System.Collections.Generic;

public class LevelBonusesData
{
    protected LevelBonusesData()
    {
        bonuses = new List<BonusType>();
    }

    protected static LevelBonusesData inst;
    public static LevelBonusesData Instance
    {
        get
        {
            // The instance is created on first access and reused after that.
            if(inst == null)
            {
                inst = new LevelBonusesData();
            }

            return inst;
        }
    }

    /// <summary>
    /// Callers can change the list's contents directly, but only this class can replace the list.
    /// </summary>
    public List<BonusType> bonuses { get; protected set; }



    public void Clear()
    {
        bonuses.Clear();
    }

    public void Add(BonusType bonusType)
    {
        if (!bonuses.Contains(bonusType))
        {
            bonuses.Add(bonusType);
        }
    }

    public void Remove(BonusType bonusType)
    {
        if (bonuses.Contains(bonusType))
        {
            bonuses.Remove(bonusType);
        }
    }
}

/*
 * Holds persisted player state: crystal currency, lives, level progress, popup-shown flags and
 * per-type bonus counts, with events raised on changes. InGameCurrency wraps the crystal amount
 * and raises its own event, and PlayerInfoModel.Crystals forwards to it. The model links itself to
 * "Settings.PlayerSettings", which supplies the lives cap. Deserialized moves the older crystals
 * field into currency and adds a zero count for every missing BonusType, so the bonus methods'
 * dictionary lookups find a key. OnCloned applies a pending life loss.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class InGameCurrency : ICloneable
{
    [JsonProperty]
    protected int currency = 0;

    public event Action OnCurrencyChanged;

    public InGameCurrency() { }

    public InGameCurrency(int currencyAmount)
    {
        currency = currencyAmount;
    }

    public int Currency
    {
        get
        {
            return currency;
        }

        set
        {
            // The event fires only when the amount actually changes.
            if (currency != value)
            {
                currency = value;

                if (OnCurrencyChanged != null)
                {
                    OnCurrencyChanged();
                }
            }
        }
    }

    /// <summary>
    /// Equality compares only the amount, and GetHashCode uses the same field, so the two agree.
    /// </summary>
    public override bool Equals(object obj)
    {
        InGameCurrency iGC = obj as InGameCurrency;
        if (iGC == null)
            return false;

        return this.currency == iGC.currency;
    }
    public override int GetHashCode()
    {
        return currency.GetHashCode();
    }

    public object Clone()
    {
        // The copy carries only the amount, not the event subscribers.
        return new InGameCurrency(currency);
    }
}

public class PlayerInfoModel : DataNode, IModelLink
{
    public static readonly string Path = "Player.PlayerInfo";
    public static readonly string InfinityLivesTimerName = "InfinityLives";

    public event Action OnCrystalsChanged;
    public event Action OnBonusesChanged;
    public event Action<BonusType> OnBonuseUsed;
    public event Action OnLivesCountChanged;

    [JsonProperty]
    protected InGameCurrency currency;

    /// <summary>
    /// Deserialized copies this value into a new currency object when no currency was stored, then
    /// sets it back to -1.
    /// </summary>
    [JsonProperty]
    protected int crystals = -1; //crystals deleted, use currency to store their count

    // lives settings
    [JsonProperty]
    protected int livesCount = 5;

    /// <summary>
    /// This field has no JsonProperty attribute. InitClone copies it across to clones.
    /// </summary>
    public int CurrentLevelNumber = 1;

    [JsonProperty]
    public int MaxLevelNumber = 1;

    [JsonProperty]
    public string LevelFileName = string.Empty;

    [JsonProperty]
    public long PreviousLifeTimerStartTime = 0;

    [JsonProperty]
    public long PreviousStartupTime = 0;

    [JsonProperty]
    public bool FirstSession = true;

    [JsonProperty]
    public int ContinueusStartupSequence = 0;

    [JsonProperty]
    public bool CaterpillarPopupWasShown = false;

    [JsonProperty]
    public bool SwappingPopupWasShown = false;

    [JsonProperty]
    public bool RocketPopupWasShown = false;

    [JsonProperty]
    public bool CarouselPopupWasShown = false;

    [JsonProperty]
    public bool GotFBLogReward = false;

    [JsonProperty]
    public bool IsLevelExitAutoAdsEnabled = true;

    [JsonProperty]
    public int NewLevelsCompleted = 0;

    [JsonProperty]
    public bool WasRated = false;

    [JsonProperty]
    public bool OutOfShotsTutorialWasShown = false;

    [JsonProperty]
    public bool GarreTiaLiked;

    [JsonProperty]
    public string CurrentSpecialOffer = string.Empty;

    [JsonProperty]
    protected bool shouldDecreaseLives = false;

    [JsonProperty]
    protected Dictionary<BonusType, int> bonuses = new Dictionary<BonusType, int>();


    protected PlayerSettingsModel settings;


    public PlayerInfoModel() : base("PlayerInfo") { }


    public InGameCurrency Currency
    {
        get { return currency; }

        set
        {
            currency = value;
        }
    }

    public int Crystals
    {
        get
        {
            return currency.Currency;
        }

        set
        {
            if (currency.Currency != value)
            {
                // A real change raises both InGameCurrency.OnCurrencyChanged and then
                // OnCrystalsChanged.
                currency.Currency = value;

                if (OnCrystalsChanged != null)
                {
                    OnCrystalsChanged();
                }
            }
        }
    }

    public int LivesCount
    {
        get { return livesCount; }

        set
        {
            // While the infinite-lives timer exists, every assignment is ignored.
            if (IsInfiniteLives)
            {
                return;
            }

            // The comparison uses the raw value, before clamping. For example, with 5 lives and a
            // cap of 5, assigning 7 passes the check, clamps back to 5 and still raises the event.
            // settings must already be linked.
            if (livesCount != value)
            {
                livesCount = Mathf.Clamp(value, 0, settings.MaxLivesCount);

                if (OnLivesCountChanged != null)
                {
                    OnLivesCountChanged();
                }
            }
        }
    }

    /// <summary>
    /// Lives count as infinite whenever a linked timer named "InfinityLives" exists.
    /// </summary>
    public bool IsInfiniteLives { get { return GetLinkedTimer(InfinityLivesTimerName) != null; } }

    public bool ShouldDecreaseLives
    {
        get
        {
            return shouldDecreaseLives;
        }

        set
        {
            if (IsInfiniteLives)
            {
                // While lives are infinite, the flag is forced to false, so OnCloned takes no
                // life.
                shouldDecreaseLives = false;
                return;
            }

            shouldDecreaseLives = value;
        }
    }

    public PlayerSettingsModel Settings { get { return settings; } }


    public int GetBonusCount(BonusType bonusType)
    {
        // The dictionary indexer throws for a missing key. Deserialized adds every enum value to
        // prevent that.
        return bonuses[bonusType];
    }

    public void AddBonus(BonusType bonusType, int count = 1)
    {
        bonuses[bonusType] = bonuses[bonusType] + count;

        if (OnBonusesChanged != null)
        {
            OnBonusesChanged();
        }
    }

    public bool RemoveBonus(BonusType bonusType, int count)
    {
        // A negative count always passes this check for a non-negative balance and resets the
        // balance to 0. For example, 3 with count -1 becomes 0. A count above the balance returns
        // false and changes nothing.
        if (bonuses[bonusType] >= count)
        {
            if (count >= 0)
            {
                bonuses[bonusType] -= count;
            }
            else
            {
                bonuses[bonusType] = 0;
            }

            if (OnBonusesChanged != null)
            {
                OnBonusesChanged();
            }

            return true;
        }

        return false;
    }

    public bool UseBonus(BonusType bonusType)
    {
        if (bonuses[bonusType] > 0)
        {
            // OnBonusesChanged fires first, then OnBonuseUsed, both after the decrement.
            bonuses[bonusType]--;

            if (OnBonusesChanged != null)
            {
                OnBonusesChanged();
            }

            if (OnBonuseUsed != null)
            {
                OnBonuseUsed(bonusType);
            }

            return true;
        }

        return false;
    }

    protected override void InitClone(DataNode clone)
    {
        base.InitClone(clone);

        (clone as PlayerInfoModel).CurrentLevelNumber = CurrentLevelNumber;
    }

    public override void OnCloned()
    {
        // A pending loss removes one life, with a floor of 0. It writes the field directly, so
        // OnLivesCountChanged is not raised here.
        if(ShouldDecreaseLives)
        {
            livesCount--;
            if(livesCount < 0)
            {
                livesCount = 0;
            }

            ShouldDecreaseLives = false;
        }

        base.OnCloned();
    }


    public override List<IModelLink> GetLinks()
    {
        // The model is its own link: GetLinkPath names the settings node and SetLinkedModel
        // receives it.
        return new List<IModelLink> { this };
    }


    #region IModelLink

    public string GetLinkPath()
    {
        return "Settings.PlayerSettings";
    }

    public void SetLinkedModel(DataNode model)
    {
        // The as-cast leaves settings null if the linked model is not a PlayerSettingsModel.
        settings = model as PlayerSettingsModel;
    }

    #endregion


    public override void Deserialized()
    {
        // A missing currency means older saved data, so the legacy crystals count becomes the
        // starting amount.
        if (currency == null)
        {
            currency = new InGameCurrency(crystals);
            crystals = -1;
        }

        // Every BonusType value gets a key, with 0 for types absent from the saved data.
        Array bonustypes = Enum.GetValues(typeof(BonusType));
        for (int i = 0; i < bonustypes.Length; i++)
        {
            BonusType bonustype = (BonusType)bonustypes.GetValue(i);
            if (!bonuses.ContainsKey(bonustype))
            {
                bonuses.Add(bonustype, 0);
            }
        }

        base.Deserialized();
    }
}

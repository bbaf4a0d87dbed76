using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This game's controller: the settings nodes the game reads and the storyline of levels, all taken
/// from the current game state.
/// </summary>
public class GameController : BaseGameController
{
    /// <summary>
    /// Node whose children are the storyline's levels, in order.
    /// </summary>
    public static readonly string StorylinePath = "Storyline";

    public static new GameController Instance
    {
        get { return BaseGameController.Instance as GameController; }
    }

    public BonusShopModel BonusesDatabase { get { return GetModel<BonusShopModel>("Shop.BonusShop"); } }

    public CrystalShopModel BankProducts { get { return GetModel<CrystalShopModel>("Shop.Bank"); } }

    public ScoresSettingsModel ScoresSettings { get { return GetModel<ScoresSettingsModel>("ScoresSettings"); } }

    public AdsSettingsModel AdsSettings { get { return GetModel<AdsSettingsModel>("AdsSettings"); } }

    public DailyBonusModel DailyBonuses { get { return GetModel<DailyBonusModel>("DailyBonus"); } }

    public FreeCrystalsModel FreeCrystalsSettings { get { return GetModel<FreeCrystalsModel>(FreeCrystalsModel.Path); } }

    public List<GameLevelModel> Storyline
    {
        get
        {
            List<GameLevelModel> levels = new List<GameLevelModel>();
            DataNode storyline = CurrentGameState.Instance.GetModel(StorylinePath);
            if (storyline != null)
            {
                foreach (DataNode node in storyline.Nodes.Values)
                {
                    if (node is GameLevelModel)
                    {
                        levels.Add(node as GameLevelModel);
                    }
                }
            }
            return levels;
        }
    }

    protected T GetModel<T>(string path) where T : DataNode
    {
        return CurrentGameState.Instance.GetModel<T>(path);
    }

    public GameLevelModel GetLevel(int number)
    {
        return GetLevel(number, false);
    }

    /// <summary>
    /// The storyline's level by number from 1; null past either end (logged unless silent).
    /// </summary>
    public GameLevelModel GetLevel(int number, bool silent)
    {
        List<GameLevelModel> levels = Storyline;
        if (number < 1 || number > levels.Count)
        {
            if (!silent)
            {
                Debug.Log("No level " + number + " in the storyline of " + levels.Count);
            }
            return null;
        }
        return levels[number - 1];
    }

    /// <summary>
    /// Number from 1 of the level in the storyline, 0 when it is not there.
    /// </summary>
    public int GetLevelNumber(GameLevelModel level)
    {
        return level == null ? 0 : Storyline.FindIndex(delegate (GameLevelModel l) { return l.Name == level.Name; }) + 1;
    }

    public static void ShowBank()
    {
        ShowBank(null);
    }

    /// <summary>
    /// Opens the crystal shop, over the parent window when one is given.
    /// </summary>
    public static void ShowBank(ViewController parent)
    {
        CrystalShopStarter starter = new CrystalShopStarter();
        if (parent != null)
        {
            InstancesManager.WindowsManager.CreateWindow(parent, starter).View.Show();
        }
        else
        {
            InstancesManager.WindowsManager.CreateWindow(starter).View.Show();
        }
    }
}

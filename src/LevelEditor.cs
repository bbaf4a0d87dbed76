using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The level editor scene: a grid of EditorCells over the boards where the palette (EditorSelector)
/// puts and removes pieces, the editor window (LevelEditorViewController) for the level settings,
/// and loading, saving and play-testing of the level. A level is either a storyline level
/// (PlayerInfo.CurrentLevelNumber > 0, saved over its file in persistent data, which the game then
/// prefers to the bundled one) or a level file (LevelFileName, a full path; CurrentLevelNumber -1).
/// Play runs the level in the game scene; with IsAutoPlayMode the Bot plays it NumAutoPlay times
/// and trys collects the shots each run took.
/// </summary>
public class LevelEditor : MonoBehaviourEx
{
    public static LevelEditor inst;
    public static bool IsEditorMode;
    public static bool IsAutoPlayMode;
    public static int NumAutoPlay;
    public static List<float> trys = new List<float>();

    public EditorCell cellTemplate;

    /// <summary>
    /// Cells are made up to this many steps from the board centre; those past maxRadius are grey.
    /// </summary>
    public int radius = 9;
    public int maxRadius = 7;

    [NonSerialized]
    public bool symmetryMode;

    protected List<EditorCell> cells = new List<EditorCell>();
    protected LevelModel level;
    protected PlayerInfoModel player;

    public LevelEditorViewController EditorView { get; protected set; }

    protected override void Awake()
    {
        base.Awake();
        inst = this;
        IsEditorMode = true;
        IsAutoPlayMode = false;
    }

    private void Start()
    {
        player = PlayerController.Instance.PlayerInfo;
        CreateCells();
        MPGame.OnLevelLoaded += OnLevelLoaded;
        EditorView = InstancesManager.WindowsManager.CreateWindow<LevelEditorViewController>(new LevelEditorWindowStarter()).View;
        EditorView.DestroyOnLevelEnd = true;
        EditorView.Show();
        Load();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        MPGame.OnLevelLoaded -= OnLevelLoaded;
        if (inst == this)
        {
            inst = null;
        }
    }

    private void OnLevelLoaded(LevelModel loaded)
    {
        level = loaded;
        EditorView.OnLevelLoad(level);
        UpdatePredefinedOrderView();
    }

    /// <summary>
    /// Loads the current level again from its file; without one the editor starts a new level.
    /// </summary>
    public void Load()
    {
        if (player.CurrentLevelNumber > 0)
        {
            MPGame.inst.LoadLevel(player.CurrentLevelNumber);
        }
        else if (!string.IsNullOrEmpty(player.LevelFileName) && File.Exists(player.LevelFileName))
        {
            MPGame.inst.LoadLevel(player.LevelFileName);
        }
        else
        {
            EditorView.Clean();
        }
    }

    /// <summary>
    /// Asks for a storyline level number or a level file name and loads that level.
    /// </summary>
    public void LoadAs()
    {
        InputBox.Show("Level number or file name", GetLevelName(), name =>
        {
            int number;
            if (int.TryParse(name, out number) && number > 0)
            {
                player.CurrentLevelNumber = number;
                player.LevelFileName = string.Empty;
            }
            else if (!string.IsNullOrEmpty(name))
            {
                player.CurrentLevelNumber = -1;
                player.LevelFileName = GetFilePath(name);
            }
            Load();
        });
    }

    /// <summary>
    /// Saves over the level's file; a level without one is saved as a new file.
    /// </summary>
    public void Save()
    {
        string path = GetCurrentPath();
        if (path == null)
        {
            SaveAs(null);
            return;
        }
        Write(path);
    }

    /// <summary>
    /// Asks for a file name and saves the level there; the file becomes the current level.
    /// onResult tells whether it was saved.
    /// </summary>
    public void SaveAs(Action<bool> onResult)
    {
        InputBox.Show("Save level as", GetLevelName(), name =>
        {
            bool saved = !string.IsNullOrEmpty(name) && level != null;
            if (saved)
            {
                player.CurrentLevelNumber = -1;
                player.LevelFileName = GetFilePath(name);
                Write(player.LevelFileName);
            }
            if (onResult != null)
            {
                onResult(saved);
            }
        }, () =>
        {
            if (onResult != null)
            {
                onResult(false);
            }
        });
    }

    /// <summary>
    /// Saves the level and plays it in the game scene.
    /// </summary>
    public void Play()
    {
        string path = GetCurrentPath();
        if (path != null)
        {
            Write(path);
        }
        IsEditorMode = false;
        InstancesManager.LevelsManager.GoByWay("ToGame");
    }

    /// <summary>
    /// Shows on every cell the number of the predefined drop step that holds its ball.
    /// </summary>
    public void UpdatePredefinedOrderView()
    {
        for (int i = 0; i < cells.Count; i++)
        {
            PredefinedOrderInput item = EditorView.prefindedOrderContainer.GetItem(cells[i].GetBall(Board.BoardType.Main));
            cells[i].SetPredefineOrder(item != null ? item.Index + 1 : 0, item != null);
        }
    }

    /// <summary>
    /// The cell mirrored across the board's vertical axis, or null.
    /// </summary>
    public EditorCell GetMirrorCell(EditorCell cell)
    {
        Vector3 centre = Board.Main.transform.position;
        Vector3 pos = cell.transform.position;
        return cells.Find(c => Mathf.Abs(c.transform.position.x - (2f * centre.x - pos.x)) < 1f && Mathf.Abs(c.transform.position.y - pos.y) < 1f);
    }

    /// <summary>
    /// The level model for a ball made in the editor; null for balls a level cannot hold.
    /// </summary>
    public static LevelModel.BallModel CreateModel(Ball ball)
    {
        if (ball is FixedBall)
        {
            return new LevelModel.FixedBallModel();
        }
        if (ball is DarkSectorBall)
        {
            return new LevelModel.DarkSectorBallModel();
        }
        if (ball is FieldOfForceBall)
        {
            return new LevelModel.FieldOfForceBallModel();
        }
        if (ball is BonusContainerBall)
        {
            return new LevelModel.BonusContainerModel() { bonusType = (ball as BonusContainerBall).bonusType };
        }
        if (ball is TargetBall)
        {
            return new LevelModel.TargetBallModel() { ballType = (ball as TargetBall).ballType, hostageType = (ball as TargetBall).hostageType, flowerId = ball.id };
        }
        if (ball is MushroomBall)
        {
            return new LevelModel.MushroomBallModel() { mushroomID = (ball as MushroomBall).MushroomID, flowerId = ball.id };
        }
        if (ball is SpiderBall)
        {
            return new LevelModel.SpiderBallModel() { flowerId = ball.id };
        }
        if (ball is SpecialFlowerBall)
        {
            return new LevelModel.SpecialFlowerBallModel() { flowerId = ball.id };
        }
        if (ball is FlowerBall)
        {
            return new LevelModel.FlowerBallModel() { flowerId = (ball as FlowerBall).flowerId };
        }
        return null;
    }

    protected void CreateCells()
    {
        Vector3 centre = Board.Main.transform.position;
        cellTemplate.gameObject.SetActive(false);
        for (int y = -radius; y <= radius; y++)
        {
            for (int x = -radius; x <= radius; x++)
            {
                Vector2 pos = LevelModel.BallModel.ModelToBoardPosition(x, y);
                if (pos.magnitude > radius * Ball.stepX)
                {
                    continue;
                }
                EditorCell cell = Instantiate(cellTemplate);
                cell.transform.parent = transform;
                cell.transform.position = new Vector3(centre.x + pos.x, centre.y + pos.y, cellTemplate.transform.position.z);
                cell.gameObject.SetActive(true);
                cell.Init(pos.magnitude > maxRadius * Ball.stepX);
                cells.Add(cell);
            }
        }
    }

    /// <summary>
    /// Writes the boards and the window's settings into the level and the level to the file.
    /// </summary>
    protected void Write(string path)
    {
        if (level == null)
        {
            return;
        }
        StoreBoards();
        EditorView.OnLevelSave(level);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        Serialization.Serialize(level, path);
        level.FileName = path;
        Debug.Log("Level saved: " + path);
    }

    /// <summary>
    /// Rebuilds the level's ball list from the balls on the boards; bubble models, which make no
    /// ball, are kept.
    /// </summary>
    protected void StoreBoards()
    {
        level.balls.RemoveAll(m => !(m is LevelModel.BubbleBallModel));
        List<Board> boards = BoardsController.GetBoards();
        for (int i = 0; i < boards.Count; i++)
        {
            foreach (Ball ball in boards[i].balls)
            {
                LevelModel.BallModel model = ball == null || !ball.isMounted ? null : ball.model ?? CreateModel(ball);
                if (model == null)
                {
                    continue;
                }
                Vector2 pos = ball.OrgLocalPos;
                if (ball is TargetBall)
                {
                    pos -= (Vector2)(ball as TargetBall).Offset;
                }
                model.position = pos;
                model.lockType = ball.Lock;
                model.isUnderFieldOfForce = ball.IsUnderFieldOfForce;
                ball.model = model;
                level.balls.Add(model);
            }
        }
    }

    protected string GetCurrentPath()
    {
        if (player.CurrentLevelNumber > 0)
        {
            GameLevelModel gameLevel = GameController.Instance.GetLevel(player.CurrentLevelNumber);
            return gameLevel == null ? null : GetFilePath(gameLevel.fileName);
        }
        return string.IsNullOrEmpty(player.LevelFileName) ? null : player.LevelFileName;
    }

    protected string GetLevelName()
    {
        return player.CurrentLevelNumber > 0 ? player.CurrentLevelNumber.ToString() : Path.GetFileNameWithoutExtension(player.LevelFileName ?? string.Empty);
    }

    protected static string GetFilePath(string name)
    {
        return Path.Combine(Application.persistentDataPath, "Levels", name + ".txt");
    }
}

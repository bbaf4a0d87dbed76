/*
 * Serializable level description: ball placements on a grid with offset rows, ball model
 * subclasses that build scene objects through BallsFactory, targets, the predefined flower order
 * and tuning values. Only members marked JsonProperty at the top level are written. After loading,
 * OnDeserialized must run to complete the shot probability list, and Create then builds the balls
 * from the board center outward. Each ball model picks a factory call, applies the shared state
 * with BaseInit, links the ball to its editor cell with EditorInit and mounts it at its converted
 * position.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class LevelModel
{
    [JsonObject]
    public class BallModel
    {
        public int x;
        public int y;
        
        public Ball.LockType lockType;

        public bool isUnderFieldOfForce;

        /// <summary>
        /// Not serialized; DarkSectorBallModel sets it to Top in its constructor.
        /// </summary>
        [JsonIgnore]
        public Board.BoardType targetBoardType;

        /// <summary>
        /// Board-space position computed from the integer grid cell. The setter converts back and
        /// rounds to the nearest cell, so a converted result of (2.4, 0.6) stores x 2 and y 1.
        /// </summary>
        [JsonIgnore]
        public Vector2 position
        {
            get { return ModelToBoardPosition(x, y); }

            set 
            {
                var modelPos = BoardToModelPosition(value);
                x = Mathf.RoundToInt(modelPos.x);
                y = Mathf.RoundToInt(modelPos.y);
            }
        }

        /// <summary>
        /// Converts grid to board by scaling with the ball step sizes and pushing odd rows (by
        /// absolute y) right by 33 units. For example, (2, -1) gives (2*stepX + 33, -stepY), while
        /// (2, 2) gives (2*stepX, 2*stepY).
        /// </summary>
        public static Vector2 ModelToBoardPosition(int x, int y)
        {
            var bPos = new Vector2(x * Ball.stepX, y * Ball.stepY);

            if (Mathf.RoundToInt(Mathf.Abs(y)) % 2 == 1)
            {
                bPos.x += 33f;
            }
            return bPos;
        }

        /// <summary>
        /// Converts board to grid by dividing by the step sizes, then shifting odd rows left by
        /// half a column. The result is not rounded here; the position setter rounds it.
        /// </summary>
        public static Vector2 BoardToModelPosition(Vector2 pos)
        {
            pos.x /= Ball.stepX;
            pos.y /= Ball.stepY;
            if (Mathf.RoundToInt(Mathf.Abs(pos.y)) % 2 == 1)
            {
                pos.x -= 0.5f;
            }

            return pos;
        }

        /// <summary>
        /// The base model produces no ball; LevelModel.Create calls it and ignores the return
        /// value.
        /// </summary>
        public virtual Ball Create()
		{
			return null;
		}

        /// <summary>
        /// Links the ball back to this model, copies the lock and force-field flags, then moves its
        /// hierarchy onto the scene layer.
        /// </summary>
        public void BaseInit(Ball ball)
        {
            ball.model = this;
            ball.Lock = lockType;
            ball.IsUnderFieldOfForce = isUnderFieldOfForce;
            ball.gameObject.SetSceneLayerRecursively();
        }

        /// <summary>
        /// Runs only inside the level editor. It finds the EditorCell collider at this model's
        /// position and records the ball there under the ball's own board type, so editor tools see
        /// balls loaded from a file.
        /// </summary>
        public void EditorInit(Ball ball)
        {
            if (LevelEditor.inst != null)
            {
                var cellCollider = Physics2D.OverlapPoint(position, 1 << LayerMask.NameToLayer("EditorCell"));
                if (cellCollider != null)
                {
                    cellCollider.GetComponent<EditorCell>().SetBall(ball, ball.BoardType);
                }
            }
        }

        public virtual Color GetFlowerColor()
        {
            return Color.white;
        }
    }

    public class FixedBallModel : BallModel
    {
        public override Ball Create()
        {
            var ball = BallsFactory.Instance.InstantiateFixedBall();          
            ball.Init();
            BaseInit(ball);
            EditorInit(ball);
            ball.MountToBoard(position);
            return ball;
        }
    }

    public class FlowerBallModel : BallModel
    {
        public int flowerId;

        public override Ball Create()
		{
            var ball = BallsFactory.Instance.InstantiateFlowerBall(flowerId);
			BaseInit(ball);
            ball.Init();
			EditorInit(ball);
			ball.MountToBoard(position);
			return ball;
		}

        /// <summary>
        /// Takes the colour from the running game's flower palette when MPGame exists, and white
        /// otherwise.
        /// </summary>
        public override Color GetFlowerColor()
        {
            if (MPGame.inst != null)
            {
                return MPGame.inst.flowersColors.GetColor(flowerId);
            }
            return base.GetFlowerColor();
        }
    }

    public class SpecialFlowerBallModel : FlowerBallModel
    {
        public override Ball Create()
        {
            var ball = BallsFactory.Instance.InstantiateSpecialFlowerBall();
            BaseInit(ball);
            ball.Init();
            EditorInit(ball);
            ball.MountToBoard(position);
            // Writes back the id the factory chose, so the serialized flowerId matches the ball
            // that was created.
            flowerId = ball.id;
            return ball;
        }
    }

    public class BubbleBallModel : FlowerBallModel
    {
        /// <summary>
        /// Uses flower id 5. Create returns null, so loading a level builds nothing for this model.
        /// </summary>
        public BubbleBallModel()
        {
            flowerId = 5;
        }

        public override Ball Create()
        {
            return null;
        }
    }

    public class TargetBallModel : FlowerBallModel
    {
        public TargetBall.BallType ballType;
        public TargetBall.HostageType hostageType;

        public override Ball Create()
        {
            var ball = BallsFactory.Instance.InstantiateTargetBall(ballType, hostageType);
            BaseInit(ball);
            ball.Init();
            EditorInit(ball);
            // Target balls mount at their grid position plus their own offset, and refresh their
            // rotation once placed.
            ball.MountToBoard(position + (Vector2)ball.Offset);
            ball.UpdateRotation();
            flowerId = ball.id;
            return ball;
        }
    }

    public class MushroomBallModel : FlowerBallModel
    {
        public int mushroomID;

        public override Ball Create()
        {
            var ball = BallsFactory.Instance.InstantiateMushroomBall(mushroomID);
            BaseInit(ball);
            ball.Init();
            EditorInit(ball);
            ball.MountToBoard(position);
            flowerId = ball.id;
            return ball;
        }
    }

    public class BonusContainerModel : BallModel
    {
        public BonusType bonusType;

        public override Ball Create()
        {
            var ball = BallsFactory.Instance.InstantiateBonusContainer(bonusType);
            BaseInit(ball);
            ball.Init();
            EditorInit(ball);
            ball.MountToBoard(position);
            return ball;
        }
    }

    public class SpiderBallModel : FlowerBallModel
    {
        public override Ball Create()
        {
            var ball = BallsFactory.Instance.InstantiateSpiderBall();
            BaseInit(ball);
            ball.Init();
            EditorInit(ball);
            ball.MountToBoard(position);
            flowerId = ball.id;
            return ball;
        }
    }

    public class DarkSectorBallModel : BallModel
    {
        public DarkSectorBallModel()
        {
            targetBoardType = Board.BoardType.Top;
        }

        public override Ball Create()
        {
            var ball = BallsFactory.Instance.InstantiateDarkSector();
            BaseInit(ball);
            ball.Init();
            EditorInit(ball);
            ball.MountToBoard(position);
            return ball;
        }
    }

    public class FieldOfForceBallModel : BallModel
    {
        public override Ball Create()
        {
            var ball = BallsFactory.Instance.InstantiateFieldOfForce();
            BaseInit(ball);
            ball.Init();
            EditorInit(ball);
            ball.MountToBoard(position);
            return ball;
        }
    }


    public enum TargetModelType
    {
        None,
        Flowers,
        Score,
        ClearBoard
    }

    [JsonObject]
    public class TargetModel
    {
        /// <summary>
        /// Not serialized; each subclass constructor sets it, so a plain TargetModel has None.
        /// </summary>
        [JsonIgnore]
        public TargetModelType TargetType;
        
        public int TargetID;
        public int NeededCount;
    }

    public class FlowerTargetModel : TargetModel
    {
        public FlowerTargetModel()
        {
            TargetType = TargetModelType.Flowers;
        }
    }

    public class ScoreTargetModel : TargetModel
    {
        public ScoreTargetModel()
        {
            TargetType = TargetModelType.Score;
        }
    }

    public class ClearBoardTargetModel : TargetModel
    {
        public ClearBoardTargetModel()
        {
            TargetType = TargetModelType.ClearBoard;
        }
    }

    [JsonObject]
    public class PredefinedFlowerItem
    {
        /// <summary>
        /// A value type with field-wise default equality, which Contains and Remove below rely on.
        /// </summary>
        public struct Coord
        {
            public int x;
            public int y;

            public Coord(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }

        public List<Coord> positions;

        public PredefinedFlowerItem()
        {
            positions = new List<Coord>();
        }

        /// <summary>
        /// Stores the caller's list itself, so later changes through either reference are shared.
        /// </summary>
        public PredefinedFlowerItem(List<Coord> positions)
        {
            this.positions = positions;
        }

        /// <summary>
        /// Duplicates are allowed; RemovePosition removes only the first match.
        /// </summary>
        public void AddPosition(int x, int y)
        {
            positions.Add(new Coord(x, y));
        }

        public void RemovePosition(int x, int y)
        {
            positions.Remove(new Coord(x, y));
        }

        public bool HasPosition(int x, int y)
        {
            return positions.Contains(new Coord(x, y));
        }
    }

    /// <summary>
    /// Not serialized, because the class opts in per member and this field has no JsonProperty; the
    /// loader sets it.
    /// </summary>
    public string FileName = string.Empty;
    
    [JsonProperty]
	public List<BallModel> balls = new List<BallModel>();

    [JsonProperty]
    public List<PredefinedFlowerItem> predefinedFlowersOrder = new List<PredefinedFlowerItem>();

    [JsonProperty]
    public List<TargetModel> targets = new List<TargetModel>();

    [JsonProperty]
    public bool isRegenerable = false;

    [JsonProperty]
    public List<float> flowersShotProbability = new List<float>();

    [JsonProperty]
    public int shellsCount = 100;

    [JsonProperty]
    public float star1Coefficient = 0;
    [JsonProperty]
    public float star2Coefficient = 0;
    [JsonProperty]
    public float star3Coefficient = 0;

    [JsonProperty]
    public bool useBubbleShots = false;

    [JsonProperty]
    public bool swapDisabled = false;

    [JsonProperty]
    protected bool collisionRotatedMainBoard = false;
    public bool CollisionRotatedMainBoard { get { return true; } set { collisionRotatedMainBoard = value; } }


    /// <summary>
    /// Orders balls by the distance of their board position from the origin, nearest first;
    /// positions are recomputed on each comparison.
    /// </summary>
    static System.Comparison<BallModel> comparison = (a, b) => a.position.magnitude.CompareTo(b.position.magnitude);

    public void Create()
    {
		// sort ball models by distance from the board center
        balls.Sort(comparison);
        // Only the first FixedBallModel after sorting, the one nearest the center, is built; later
        // ones are skipped. List.Sort is not stable, so among fixed balls at equal distance the
        // chosen one is not defined.
        bool fixInited = false;
        for (int i = 0; i < balls.Count; ++i)
        {
            BallModel ball = balls[i];
            // create only one fixed element
            if (ball is FixedBallModel)
            {
                if (!fixInited)
                {
                    fixInited = true;
                }
                else
                {
                    continue;
                }
            }
            ball.Create();
        }
	}

    public void OnDeserialized()
    {
        // fills missing flower probabilities of older level files
        if (flowersShotProbability.Count < FlowerBall.TypesCount)
        {
            // Pads with weight 1 up to TypesCount: for example, 4 stored values and 7 types append
            // three 1s. Longer lists are left as they are.
            for (int i = flowersShotProbability.Count; i < FlowerBall.TypesCount; ++i)
            {
                flowersShotProbability.Add(1);
            }
        }
    }

    /// <summary>
    /// Counts FlowerBallModel and all its subclasses, because the check is by type compatibility.
    /// Bubble, target, mushroom, spider and special entries are therefore included.
    /// </summary>
    public int GetFlowerBallsCount()
    {
        int count = 0;
        for (int i = 0; i < balls.Count; ++i)
        {
            if (balls[i] is FlowerBallModel) {
                count++;
            }
        }

        return count;
    }

    public bool HasScoreTarget
    {
        get
        {
            for (int i = 0; i < targets.Count; ++i)
            {
                if (targets[i].TargetType == TargetModelType.Score)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public bool HasClearBoardTarget
    {
        get
        {
            for (int i = 0; i < targets.Count; ++i)
            {
                if (targets[i].TargetType == TargetModelType.ClearBoard)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Returns true for single or double frozen locks only; dandelion locks do not count.
    /// </summary>
    public bool HasFrozenElements
    {
        get
        {
            for (int i = 0; i < balls.Count; ++i)
            {
                if (balls[i].lockType == Ball.LockType.Frozen || balls[i].lockType == Ball.LockType.FrozenDouble)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

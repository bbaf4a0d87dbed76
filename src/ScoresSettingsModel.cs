/*
 * Holds the scoring rules for matched and dropped balls. Match and drop scores grow linearly with
 * the series count, and animal balls score a multiple of the drop base times the series count plus
 * one. GetScore returns 0 for any model that is not a FlowerBallModel.
 */
using Newtonsoft.Json;

public class ScoresSettingsModel : DataNode
{
    [JsonProperty]
    public int BaseMatchScore = 10;

    [JsonProperty]
    public int BaseDropScore = 15;

    [JsonProperty]
    public int MatchScoreIncrement = 5;

    [JsonProperty]
    public int DropScoreIncrement = 10;

    [JsonProperty]
    public int RemainStepScore = 100;

    [JsonProperty]
    public int BounceScore = 5;

    [JsonProperty]
    public float StarLevel1 = 1.0f;

    [JsonProperty]
    public float StarLevel2 = 1.5f;

    [JsonProperty]
    public float StarLevel3 = 2.0f;

    /// <summary>
    /// With the default drop base of 15, the small animal base is 45 and the big animal base is 15
    /// * 7 = 105.
    /// </summary>
    public int BaseSmallAnimalScore { get { return BaseDropScore * 3; } }

    public int BaseBigAnimalScore { get { return BaseDropScore * 7; } }


    public ScoresSettingsModel() : base("ScoresSettings") { }


    public int GetMatchScore(int seriesCount)
    {
        // For example, a series of 2 gives 10 + 5 * 2 = 20.
        return BaseMatchScore + MatchScoreIncrement * seriesCount;
    }

    public int GetDropScore(int seriesCount)
    {
        // For example, a series of 2 gives 15 + 10 * 2 = 35.
        return BaseDropScore + DropScoreIncrement * seriesCount;
    }

    public int GetAnimalScore(TargetBall.BallType ballType, int seriesCount)
    {
        switch(ballType)
        {
            case TargetBall.BallType.BubbleCell3:
                // For example, a series of 0 gives 45 and a series of 2 gives 45 * 3 = 135. Any
                // other ball type scores 0.
                return BaseSmallAnimalScore * (seriesCount + 1);
            case TargetBall.BallType.BubbleCell7:
                return BaseBigAnimalScore * (seriesCount + 1);
        }

        return 0;
    }

    public int GetScore(LevelModel.BallModel model, MPGame.MatchType actionType, int seriesCount)
    {
        //score received for any other balls never counts
        if (!(model is LevelModel.FlowerBallModel))
        {
            return 0;
        }

        if (model is LevelModel.TargetBallModel)
        {
            // Animal scoring ignores actionType and depends only on the target's ballType and the
            // series.
            return GetAnimalScore((model as LevelModel.TargetBallModel).ballType, seriesCount);
        }

        // Every action type other than Match gets the drop score.
        return actionType == MPGame.MatchType.Match ? GetMatchScore(seriesCount) : GetDropScore(seriesCount);
    }
}

/*
 * Loads level models by level number or by catalogue entry, and caches the ones read from bundled
 * resources. A file of the same name in persistentDataPath's Levels folder takes priority. That
 * file is read from disk again on every call and is not cached. Otherwise the resource is
 * deserialized once and kept by level name until CleanUp.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public static class LevelController
{
    static Dictionary<string, LevelModel> cachedLevels = new Dictionary<string, LevelModel>();

	public static LevelModel GetLevelModel(int levelNumber)
	{
        GameLevelModel levelModel = GameController.Instance.GetLevel(levelNumber);
        if (levelModel != null)
        {
            return GetLevelModel(levelModel);
        }
        // Returns null when GameController has no level with this number.
        return null;
	}

    public static LevelModel GetLevelModel(GameLevelModel level)
    {
        string levelFileName = Application.persistentDataPath + "/Levels/" + level.fileName + ".txt";
        FileInfo info = new FileInfo(levelFileName);

        if (info.Exists) 
        {
            return GetLevelModel(levelFileName);
        }

        if (cachedLevels.ContainsKey(level.Name))
        {
            return cachedLevels[level.Name];
        }

        TextAsset levelAsset = Resources.Load("Levels/" + level.fileName) as TextAsset;
        MemoryStream stream = new MemoryStream(levelAsset.bytes);

        var model = Serialization.DeSerialize<LevelModel>(stream);
        if (model != null) 
        {
            // For resource-loaded models, FileName records the resource path, not a disk path.
            model.FileName = "Levels/" + level.fileName;
            model.OnDeserialized();
            cachedLevels.Add(level.Name, model);
        }
        return model;
    }

    public static LevelModel GetLevelModel(string levelFileName)
    {
        LevelModel model;
        using (StreamReader reader = new StreamReader(levelFileName))
        {
            model = Serialization.DeSerialize<LevelModel>(reader.BaseStream);
        }
        if (model != null)
        {
            model.FileName = levelFileName;
            // OnDeserialized pads any missing shot probabilities before the model is handed out.
            model.OnDeserialized();
        }
        return model;
    }

    public static void CleanUp()
    {
        cachedLevels.Clear();
    }
}

using System;
using System.IO;
using UnityEngine;

namespace CoreEngine
{
    /// <summary>
    /// A game's settings for the framework (GameEntry.CreateGameSettings() supplies them): names, URLs,
    /// switches, and the settings data every game state is made from.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Screen size the game's layout is made for.
        /// </summary>
        public class ReferenceResolution
        {
            public float width;
            public float height;
        }

        public string productName = string.Empty;

        public ReferenceResolution gameReferenceResolution = new ReferenceResolution();

        /// <summary>
        /// Resources path of the settings tree data.
        /// </summary>
        public string settingsDataPath = "GameSettings";

        public string mainStorageURL = string.Empty;

        public string sharedStorageURL = string.Empty;

        public string webStoragePassword = string.Empty;

        public string paymentsURL = string.Empty;

        /// <summary>
        /// Secret the payment-check messages are encrypted with (CryptLib).
        /// </summary>
        public string paymentsKey = string.Empty;

        public string androidPublicKey = string.Empty;

        public bool useSharedWebStorage;

        public bool useLocalNotifications;

        public bool useRemoteNotifications;

        protected DataNode settingsTree;

        protected string deviceUserID;

        /// <summary>
        /// A new game state holding a copy of the settings tree (read from the data once).
        /// </summary>
        public virtual CurrentGameState GetCGS()
        {
            if (settingsTree == null)
            {
                TextAsset data = Resources.Load(settingsDataPath) as TextAsset;
                settingsTree = Serialization.DeSerializeFromData<DataNode>(data.text);
                settingsTree.OnTreeLoaded();
            }
            return new CurrentGameState(settingsTree.CloneTree());
        }

        /// <summary>
        /// The algorithm the player's state is synchronised with after loading; null for none.
        /// </summary>
        public virtual SyncAlgorithm GetDefaultSyncAlgorithm(Action<bool> onSaved)
        {
            return null;
        }

        /// <summary>
        /// The social network ID while logged in, otherwise an ID made once for this device.
        /// </summary>
        public virtual string GetUniqueUserID()
        {
            if (InstancesManager.SocialManager != null && InstancesManager.SocialManager.Logged)
            {
                return InstancesManager.SocialManager.Me.ID;
            }
            if (deviceUserID == null)
            {
                string path = Path.Combine(Application.persistentDataPath, "device.id");
                if (!File.Exists(path))
                {
                    File.WriteAllText(path, Guid.NewGuid().ToString("N"));
                }
                deviceUserID = File.ReadAllText(path);
            }
            return deviceUserID;
        }

        public virtual BaseGameController CreateGameController()
        {
            return new BaseGameController();
        }
    }
}

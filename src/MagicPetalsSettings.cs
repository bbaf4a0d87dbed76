using System;
using CoreEngine;

/// <summary>
/// Magic Petals' settings. Saves go to the ES2Web save server; no secret is kept in code.
/// </summary>
public class MagicPetalsSettings : Settings
{
    public MagicPetalsSettings()
    {
        productName = "Magic Petals";
        gameReferenceResolution = new ReferenceResolution { width = 1280f, height = 720f };
        mainStorageURL = "http://mp1.savehost.example/?webfilename=";
        sharedStorageURL = "http://mp.savehost.example/?webfilename=";
        paymentsURL = "https://payments.mp.studio.example/check?payment=";
        useSharedWebStorage = true;
        useLocalNotifications = true;
        useRemoteNotifications = true;
    }

    /// <summary>
    /// Everything is synchronised with the shared storage, when its processor runs.
    /// </summary>
    public override SyncAlgorithm GetDefaultSyncAlgorithm(Action<bool> onSaved)
    {
        return WebDataProcessor.SharedInstance != null ? new SyncAllAlgorithm(onSaved) : null;
    }

    public override BaseGameController CreateGameController()
    {
        return new GameController();
    }
}

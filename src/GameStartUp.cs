using System;
using UnityEngine;

/// <summary>
/// The start: the first scene's object boots the framework (InstancesManager.Boot) and opens the
/// map. Added to a window, LoginFromGame signs the player in to the social network from inside the
/// game and synchronises the save for the signed-in player.
/// </summary>
public class GameStartUp : MonoBehaviour
{
    private bool login;
    private Action onLogged;

    void Start()
    {
        if (login || InstancesManager.LevelsManager != null)
            return;
        InstancesManager.Boot();
        InstancesManager.LevelsManager.GoByWay("ToMap");
    }

    /// <summary>
    /// Signs in; on success the player's save is synchronised and onLogged called, or, with no
    /// callback, the map is opened again for the signed-in player.
    /// </summary>
    public void LoginFromGame(Action onLogged)
    {
        login = true;
        this.onLogged = onLogged;
        SocialManager.OnLoginSuccessful += OnLoginSuccessful;
        SocialManager.OnLoginFailed += OnLoginFailed;
        InstancesManager.SocialManager.Login();
    }

    private void OnLoginSuccessful()
    {
        Unsubscribe();
        InstancesManager.PlayersManager.Players.CurrentPlayer.Sync();
        if (onLogged != null)
            onLogged();
        else
            InstancesManager.LevelsManager.GoByWay("ToMap");
        Destroy(this);
    }

    private void OnLoginFailed(string error)
    {
        Unsubscribe();
        Debug.Log("GameStartUp: login failed: " + error);
        Destroy(this);
    }

    private void Unsubscribe()
    {
        SocialManager.OnLoginSuccessful -= OnLoginSuccessful;
        SocialManager.OnLoginFailed -= OnLoginFailed;
    }

    void OnDestroy()
    {
        Unsubscribe();
    }
}

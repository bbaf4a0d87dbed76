using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Changes scenes ("levels") by named ways, under the loading view. A change goes:
/// OnLevelStartEnding, the loading view covers the screen, OnLevelEnding, the level's windows are
/// destroyed, OnPreloadLevelBlocking holds the load while a handler asks for more time, the scene
/// is loaded, OnLevelLoaded, the loading view uncovers the screen, isLevelLoading goes false and
/// OnLevelLoadedAndFadeWasHidden.
/// </summary>
public class LevelsManager : MonoBehaviour
{
    /// <summary>
    /// A scene of the game.
    /// </summary>
    public class Level
    {
        private readonly string name;

        public Level(string name)
        {
            this.name = name;
        }

        public string GetName()
        {
            return name;
        }
    }

    /// <summary>
    /// Opens the loading view ("Common/Loading").
    /// </summary>
    private class LoadingStarter : IWindowStarter
    {
        public string GetGroup()
        {
            return "Common";
        }

        public string GetName()
        {
            return "Loading";
        }

        public void SetupModels(ViewController viewController)
        {
        }
    }

    /// <summary>
    /// The ways between scenes and the scene each leads to.
    /// </summary>
    private static readonly Dictionary<string, string> ways = new Dictionary<string, string>
    {
        { "ToMap", "Map" },
        { "ToGame", "Game" },
        { "ToEditor", "LevelEditor" }
    };

    public static Action OnLevelStartEnding;
    public static Action OnLevelEnding;
    public static Action<Level> OnLevelLoaded;
    public static Action OnLevelLoadedAndFadeWasHidden;

    /// <summary>
    /// Each handler returns how many more seconds the load must wait (0 lets it go on).
    /// </summary>
    public static Func<float> OnPreloadLevelBlocking;

    public static bool isLevelLoading;

    private LoadingViewController loadingView;
    private bool covered;
    private bool uncovered;

    public Level CurLevel { get; private set; }

    public void GoByWay(string way)
    {
        string scene;
        if (!ways.TryGetValue(way, out scene))
        {
            Debug.LogError("LevelsManager: no way " + way);
            return;
        }
        LoadLevel(new Level(scene));
    }

    public void ReloadLevel()
    {
        if (CurLevel != null)
            LoadLevel(new Level(CurLevel.GetName()));
    }

    /// <summary>
    /// Loads the level unless a load is already going on.
    /// </summary>
    public void LoadLevel(Level level)
    {
        if (isLevelLoading)
            return;
        isLevelLoading = true;
        StartCoroutine(Load(level));
    }

    private IEnumerator Load(Level level)
    {
        bool first = CurLevel == null;
        if (!first && OnLevelStartEnding != null)
            OnLevelStartEnding();

        LoadingViewController view = GetLoadingView();
        if (view != null)
        {
            covered = false;
            if (first)
                view.SendMessage("SetMainSplash", new GameObject("MainSplash").AddComponent<tk2dSprite>(), SendMessageOptions.DontRequireReceiver);
            view.StartLoading(new LevelDescription(first ? LevelDescription.LoadingType.MainSplash : LevelDescription.LoadingType.Cover));
            while (!covered)
                yield return null;
        }

        if (!first && OnLevelEnding != null)
            OnLevelEnding();
        InstancesManager.WindowsManager.DestroyLevelWindows();

        for (float wait = PreloadBlocking(); wait > 0f; wait = PreloadBlocking())
            yield return new WaitForSeconds(wait);

        SceneManager.LoadScene(level.GetName());
        yield return null;
        CurLevel = level;
        if (OnLevelLoaded != null)
            OnLevelLoaded(level);

        if (view != null)
        {
            uncovered = false;
            view.HideLoading();
            while (!uncovered)
                yield return null;
        }
        isLevelLoading = false;
        if (OnLevelLoadedAndFadeWasHidden != null)
            OnLevelLoadedAndFadeWasHidden();
    }

    /// <summary>
    /// The longest wait any OnPreloadLevelBlocking handler asks for.
    /// </summary>
    private static float PreloadBlocking()
    {
        float wait = 0f;
        if (OnPreloadLevelBlocking != null)
            foreach (Func<float> handler in OnPreloadLevelBlocking.GetInvocationList())
                wait = Mathf.Max(wait, handler());
        return wait;
    }

    private LoadingViewController GetLoadingView()
    {
        if (loadingView == null)
        {
            loadingView = InstancesManager.WindowsManager.CreateWindow<LoadingViewController>(new LoadingStarter()).View;
            if (loadingView != null)
            {
                loadingView.OnLoadingWasShown += () => covered = true;
                loadingView.OnLoadingWasHidden += () => uncovered = true;
            }
        }
        return loadingView;
    }
}

/*
 * Captures what a camera renders into its target texture and can save it as PNG or JPEG under the
 * persistent data path. MakeScreenshot activates the object. Unity then calls OnPostRender after
 * the camera draws, which reads the render texture into result, runs the AfterSnap hook (which
 * raises OnScreenshotWasTaken by default), optionally saves, and deactivates the object again.
 * Setup in Init runs only on tablets and PCs.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

public class ScreenshotMaker : MonoBehaviourEx
{
    public Camera screenshotCamera;
    public bool clearOldImage;
    public Vector2 textureSize;
    public bool checkRetina;
    public bool saveToJPEG;

    [NonSerialized]
    public Texture2D result;

    public bool saveToFile = true;
    public string fileName = "photo.png";
    public bool destroyOnSave = true;

    public event Action OnScreenshotWasTaken;

    public static bool IsEnabled
    {
        get
        {
            return Platformer.IsTablet || Platformer.IsPC;
        }
    }

    public string Path
    {
        get
        {
            // Example: fileName "shot" becomes persistentDataPath + "/shot.jpg" when saveToJPEG is
            // set, and "/shot.png" otherwise.
            return Application.persistentDataPath + "/" + fileName + (saveToJPEG ? ".jpg" : ".png");
        }
    }

    protected int width
    {
        get
        {
            // Example: textureSize.x of 512 with a retina scale of 2 gives 1024 pixels; the float
            // result is truncated.
            return (int)(textureSize.x * curRetinaScale);
        }
    }

    protected int height
    {
        get
        {
            return (int)(textureSize.y * curRetinaScale);
        }
    }

    protected float curRetinaScale
    {
        get
        {
            return checkRetina ? Platformer.CurRetinaScale : 1f;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        if (IsEnabled)
        {
            Init();
        }
    }

    protected virtual void Init()
    {
        screenshotCamera = GetComponent<Camera>();
        // Resizes the camera's render texture to the retina-scaled size before any capture.
        if (screenshotCamera.targetTexture.height != height)
        {
            screenshotCamera.targetTexture.height = height;
        }
        if (screenshotCamera.targetTexture.width != width)
        {
            screenshotCamera.targetTexture.width = width;
        }
        if (clearOldImage)
        {
            // When starting fresh, the texture's old contents are discarded.
            screenshotCamera.targetTexture.DiscardContents(true, true);
            screenshotCamera.targetTexture.isPowerOfTwo = false;
            screenshotCamera.targetTexture.dimension = TextureDimension.Tex2D;
        }
    }

    public virtual void MakeScreenshot()
    {
        gameObject.SetActive(true);
    }

    public virtual void CleanUp(bool destroySelf)
    {
        screenshotCamera.targetTexture.DiscardContents();
        screenshotCamera.targetTexture = null;
        if (result != null)
        {
            Destroy(result);
        }
        result = null;
        if (destroySelf)
        {
            Destroy(gameObject);
        }
        // Schedules resource unloading two seconds later so freed textures can be reclaimed.
        LeanTween.delayedCall(InstancesManager.UnloadResources, 2);
    }

    private void OnPostRender()
    {
        // Without clearOldImage, the capture is read over the previously saved file, so that file
        // must already exist at Path.
        if (clearOldImage)
        {
            result = new Texture2D(width, height, TextureFormat.ARGB32, false);
        }
        else
        {
            result = LoadPNG();
        }

        // ReadPixels reads from RenderTexture.active, so the camera's texture is made active
        // briefly and the previous one is restored.
        var previousActive = RenderTexture.active;
        RenderTexture.active = screenshotCamera.targetTexture;
        result.ReadPixels(new Rect(0f, 0f, width, height), 0, 0, false);
        RenderTexture.active = previousActive;
        result.Apply();

        AfterSnap();

        if (saveToFile)
        {
            if (saveToJPEG)
            {
                SaveJPEG(result);
            }
            else
            {
                SavePNG(result);
            }
        }
        // Deactivating stops further OnPostRender calls until the next MakeScreenshot.
        gameObject.SetActive(false);
    }

    protected virtual void AfterSnap()
    {
        if (OnScreenshotWasTaken != null)
        {
            OnScreenshotWasTaken();
        }
    }

    private void SavePNG(Texture2D tex)
    {
        byte[] bytes = tex.EncodeToPNG();
        // The bytes are encoded before CleanUp destroys the texture, so the write still works
        // after cleanup.
        if (destroyOnSave)
        {
            CleanUp(true);
        }
        File.WriteAllBytes(Path, bytes);
    }

    private void SaveJPEG(Texture2D tex)
    {
        byte[] bytes = tex.EncodeToJPG(95);
        if (destroyOnSave)
        {
            CleanUp(true);
        }
        File.WriteAllBytes(Path, bytes);
    }

    private Texture2D LoadPNG()
    {
        byte[] bytes = File.ReadAllBytes(Path);
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
        texture.LoadImage(bytes);
        return texture;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        OnScreenshotWasTaken = null;
    }
}

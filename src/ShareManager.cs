using System.IO;
using Services;
using UnityEngine;

/// <summary>
/// Takes the screenshot of a run's end and shares it, with the best score and the store page, through the
/// device's share sheet.
/// </summary>
public class ShareManager : MonoBehaviour
{
    [SerializeField] private string appUrl;

    public static ShareManager Instance { get; private set; }

    public string AppUrl
    {
        get
        {
            return appUrl;
        }
    }

    public string ScreenshotPath
    {
        get
        {
            return Path.Combine(Application.persistentDataPath, "screenshot.png");
        }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void CreateScreenshot()
    {
        ScreenCapture.CaptureScreenshot(ScreenshotPath);
    }

    public void ShareScreenshotWithText()
    {
        string text = "My best score is " + ScoreManager.Instance.BestScore + "! Can you beat it? " + AppUrl;
        ShareSheet.Share(ScreenshotPath, text);
    }
}

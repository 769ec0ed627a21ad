/*
 * Stores the chosen screen width, height and fullscreen flag in PlayerPrefs and reads them back.
 * When nothing is saved, size falls back to the last entry of Screen.resolutions, or 1280x720 if
 * that list is empty, and fullscreen defaults to true. SetResolution saves all three values,
 * flushes PlayerPrefs and then applies them.
 */
using UnityEngine;
public static class SYRINIAScreen
{
    private const string sWidth = "ScreenWidth";
    private const string sHeight = "ScreenHeight";
    private const string sFullscreen = "Fullscreen";
    private const int DefaultWidth = 1280;
    private const int DefaultHeight = 720;

    public static bool HasWidth { get { return PlayerPrefs.HasKey(sWidth); } }
    public static int Width
    {
        // The fallback is used only while the key is absent; once a value is set, even 0 is
        // returned as stored.
        get { return HasWidth ? PlayerPrefs.GetInt(sWidth) : MaxWidth; }
        set { PlayerPrefs.SetInt(sWidth, value); }
    }

    public static bool HasHeight { get { return PlayerPrefs.HasKey(sHeight); } }
    public static int Height
    {
        get { return PlayerPrefs.HasKey(sHeight) ? PlayerPrefs.GetInt(sHeight) : MaxHeight; }
        set { PlayerPrefs.SetInt(sHeight, value); }
    }

    public static bool HasFullScreen { get { return PlayerPrefs.HasKey(sFullscreen); } }
    public static bool FullScreen
    {
        // Only a stored 1 means fullscreen; 0 or any other number reads as windowed.
        get { return HasFullScreen ? 1 == PlayerPrefs.GetInt(sFullscreen) : true; }
        set { PlayerPrefs.SetInt(sFullscreen, value ? 1 : 0); }
    }

	/// <summary>
	/// The MaxWidth based off Unity supported resolutions and the current device.
	/// </summary>
    public static int MaxWidth
    {
        get
        {
            Resolution[] resolutions = Screen.resolutions;
            if (resolutions.Length > 0)
                return resolutions[resolutions.Length - 1].width;
            else
                return DefaultWidth;
        }
    }

	/// <summary>
	/// The MaxHeight based off Unity supported resolutions and the current device.
	/// </summary>
	/// <value>The max height.</value>
    public static int MaxHeight
    {
        get
        {
            Resolution[] resolutions = Screen.resolutions;
            if (resolutions.Length > 0)
                return resolutions[resolutions.Length - 1].height;
            else
                return DefaultHeight;
        }
    }

    public static void SetResolution(int width, int height, bool fullScreen)
    {
        Width = width;
        Height = height;
        FullScreen = fullScreen;
        // Flushes the three keys before the resolution change is applied.
        PlayerPrefs.Save();
        Screen.SetResolution(width, height, fullScreen);
    }
}

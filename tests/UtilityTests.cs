using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a fresh engine: no objects, no scenes, no PlayerPrefs (the last test's objects go as at a
// quit).
public abstract class EngineTest
{
    protected EngineTest()
    {
        Engine.Reset();
    }

    // An object by path from its root (null when there is none), and a component on it.
    protected static GameObject Go(string path)
    {
        int cut = path.IndexOf('/');
        GameObject root = Engine.FindRoot(cut < 0 ? path : path.Substring(0, cut));
        return cut < 0 || root == null ? root : root.transform.Find(path.Substring(cut + 1))?.gameObject;
    }

    protected static T Get<T>(string path) where T : Component { return Go(path).GetComponent<T>(); }
}

public class UtilityTests : EngineTest
{
    [Fact]
    public void ScreenFallsBackToLastResolutionUntilOneIsSaved()
    {
        Screen.resolutions = new[] { new Resolution { width = 800, height = 600 }, new Resolution { width = 1920, height = 1080 } };
        Assert.Equal(1920, SYRINIAScreen.Width);
        Assert.Equal(1080, SYRINIAScreen.Height);
        Assert.True(SYRINIAScreen.FullScreen);

        SYRINIAScreen.SetResolution(800, 600, false);
        Assert.Equal(800, SYRINIAScreen.Width);
        Assert.Equal(600, SYRINIAScreen.Height);
        Assert.False(SYRINIAScreen.FullScreen);

        Screen.resolutions = new Resolution[0];
        PlayerPrefs.DeleteKey("ScreenWidth");
        Assert.Equal(1280, SYRINIAScreen.Width);
    }
}

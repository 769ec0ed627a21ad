using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a fresh engine: no objects, no scenes, no PlayerPrefs. The last test's objects go first
// as at a quit (OnDestroy runs), so their listeners leave the game's static events.
public abstract class EngineTest
{
    protected EngineTest()
    {
        foreach (GameObject root in Engine.Roots) Object.DestroyImmediate(root);
        Engine.Reset();
    }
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

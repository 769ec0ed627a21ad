/*
 * Replays session.txt, shipped beside the test assembly, through a desktop Host one line at a
 * time, stopping at the first line Execute answers false, then expects the level-complete panel up
 * and no error or Exception text.
 */
using System.IO;
using Xunit;

public class ExampleTests : EngineTest
{
    [Fact]
    public void SessionFileReachesTheLevelCompletePanel()
    {
        StringWriter output = new StringWriter();
        Host.Start("desktop", null, null, output);
        foreach (string line in File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "session.txt")))
            if (!Host.Execute(line, output)) break;

        Assert.Equal(MenuSystemEvent.MenuStates.COMPLETE, MenuSystemHandler.Singleton.State);
        Assert.True(MenuSystemHandler.Singleton.LevelCompletePanel.gameObject.active);
        Assert.DoesNotContain("error", output.ToString());
        Assert.DoesNotContain("Exception", output.ToString());
    }
}

using Xunit;

public class HostTests
{
    /// <summary>The program's start: the menu, play, and a shape dragged onto the board.</summary>
    [Fact]
    public void StartsAtTheMenuAndPlacesAShape()
    {
        if (World.Forked(this)) return;
        HostApp app = World.Launch();
        Assert.Contains("== MainMenu ==", app.Screen());
        Assert.Contains("== Game ==", app.Execute("click PlayButton"));
        int tiles = World.Find<ShapeTray>().GetCurrentShapesData()[0].Coordinates.Count;

        string screen = app.Execute("drag 0 0 0");

        Assert.Equal(tiles, CountPlaced());
        Assert.Contains("tray 0: empty", screen);
        Assert.Contains("camera size 14, background #", screen);
    }

    private static int CountPlaced()
    {
        Board board = World.Find<Board>();
        int count = 0;
        for (int x = 0; x < board.Size; x++) {
            for (int y = 0; y < board.Size; y++) {
                count += board.GetTileAt(x, y).StackSize;
            }
        }
        return count;
    }
}

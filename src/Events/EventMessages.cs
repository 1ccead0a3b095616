namespace Events
{
    /// <summary>
    /// Published when a session begins; isTutorial flags a tutorial session.
    /// </summary>
    public class StartSessionMessage
    {
        public bool isTutorial;
    }

    public class EndSessionMessage
    {

    }

    public class InviteSentMessage
    {

    }

    /// <summary>
    /// Published by the board after a shape is placed and its lines are cleared.
    /// </summary>
    public class ShapePlacedMessage
    {
        public Shape shape;
    }

    /// <summary>
    /// tilesAmount counts line and special clears together; lineTilesAmount only the line tiles.
    /// </summary>
    public class LineClearedMessage
    {
        public Board board;
        public int tilesAmount;
        public int lineTilesAmount;
    }

    public class BoardEmptiedMessage
    {

    }

    public class NewHighscoreMessage
    {

    }

    public class ScoreChangedMessage
    {
        public int score;
    }

    public class BoosterUsedMessage
    {
        public BoosterType type;
    }

    /// <summary>
    /// currentStage is the stage just reached, counted from 1.
    /// </summary>
    public class StageUpMessage
    {
        public int currentStage;
    }

    public class TutorialCompletedMessage
    {

    }

    public class FacebookConnectMessage
    {

    }
}

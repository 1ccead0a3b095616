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
}

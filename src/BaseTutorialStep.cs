using UnityEngine;

/// <summary>
/// One tutorial step, on its own object: shown while the step runs. EndStep hands control back to
/// the TutorialManager, which starts the next step.
/// </summary>
public abstract class BaseTutorialStep : MonoBehaviour
{
    protected TutorialManager tutorialManager;

    public void StartStep(TutorialManager tutorialManager)
    {
        this.tutorialManager = tutorialManager;
        gameObject.SetActive(true);
    }

    protected void EndStep()
    {
        gameObject.SetActive(false);
        tutorialManager.OnStepEnded();
    }
}

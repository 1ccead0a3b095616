using System.Collections;
using System.Collections.Generic;
using Events;
using UnityEngine;

/// <summary>
/// Runs the tutorial steps one after another until the last ends, then stores the completion. No
/// game state is saved in a session that runs the tutorial.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    private const string tutorialCompletedKey = "TutorialCompleted";

    [SerializeField] private List<BaseTutorialStep> steps = new List<BaseTutorialStep>();

    private int currentStep = -1;

    public bool TutorialAvailable
    {
        get { return steps.Count > 0 && PlayerPrefs.GetInt(tutorialCompletedKey, 0) == 0; }
    }

    public void Init(Board board, ShapeTray shapeTray, GameStateSaver gameStateSaver)
    {
        foreach (var step in steps)
        {
            step.gameObject.SetActive(false);
        }

        if (TutorialAvailable)
        {
            gameStateSaver.BlockSave();
            StartStep(0);
        }
    }

    /// <summary>
    /// The next session runs the tutorial again.
    /// </summary>
    public void ClearProgress()
    {
        PlayerPrefs.DeleteKey(tutorialCompletedKey);
    }

    public void OnStepEnded()
    {
        // The next step starts a frame later, so the input that ended this step cannot end it too.
        StartCoroutine(NextStepCoroutine());
    }

    private IEnumerator NextStepCoroutine()
    {
        yield return null;

        if (currentStep + 1 < steps.Count)
        {
            StartStep(currentStep + 1);
        }
        else
        {
            CompleteTutorial();
        }
    }

    private void StartStep(int index)
    {
        currentStep = index;
        // Steps are numbered from 1 in analytics.
        AnalyticsManager.Instance.EnterTutorialStep(index + 1);
        steps[index].StartStep(this);
    }

    private void CompleteTutorial()
    {
        PlayerPrefs.SetInt(tutorialCompletedKey, 1);
        AnalyticsManager.Instance.CompleteTutorial();
        EventAggregator.Publish(new TutorialCompletedMessage());
    }
}

using System;
using UnityEngine;
using Events;

/// <summary>
/// Tracks the stage from the score: each time the score reaches the current stage's scoreToReach,
/// and a next stage exists, the stage rises by one.
/// </summary>
public class StageManager : MonoBehaviour, IHandle<ScoreChangedMessage> {
    [SerializeField] private StageData stageData;

    public event Action OnStageUp;

    private int currentStage = 1;

    public int CurrentStage => currentStage;
    public StageData.StageConfig CurrentStageConfig => stageData.stageConfigs[currentStage - 1];

    public void Init() {
        currentStage = 1;
        EventAggregator.Subscribe(this);
    }

    /// <summary>
    /// A single large change (such as a restored score) can pass several stages; each one is
    /// raised in turn.
    /// </summary>
    public void Handle(ScoreChangedMessage message) {
        while (currentStage < stageData.stageConfigs.Count && message.score >= CurrentStageConfig.scoreToReach) {
            currentStage++;
            OnStageUp?.Invoke();
            EventAggregator.Publish(new StageUpMessage { currentStage = currentStage });
        }
    }

    private void OnDestroy() {
        EventAggregator.Unsubscribe(this);
    }
}

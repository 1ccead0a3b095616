/*
 * Turns style unlock data into condition objects that call a callback once met. GetCondition picks
 * a subclass by the data's runtime type, then the caller runs Init, which subscribes to
 * EventAggregator messages or unlocks at once if Facebook is already linked. Handlers call Unlock,
 * which invokes the stored callback, then unsubscribe.
 */
using System;
using Events;
using UnityEngine;

public abstract class StyleUnlockCondition
{
    private Action unlockedCallback;
    public abstract void Init();

    public StyleUnlockCondition(Action unlockCallback)
    {
        unlockedCallback = unlockCallback;
    }
    /// <summary>
    /// Unhandled data types log an error and return null, so the result needs a null check before
    /// Init.
    /// </summary>
    public static StyleUnlockCondition GetCondition(Styles.StyleUnlockData data, Action unlockCallback)
    {
        if (data is Styles.FacebookConnectStyleUnlock)
        {
            return new FacebookUnlockCondition(unlockCallback);
        }
        else if (data is Styles.ScoreReachedStyleUnlock)
        {
            return new ScoreReachedUnlockCondition((Styles.ScoreReachedStyleUnlock)data, unlockCallback);
        }
        else
        {
            Debug.LogError("Type of Unlock Data " + data.GetType() + " not found!");
        }

        return null;
    }

    protected void Unlock()
    {
        if (this.unlockedCallback != null)
            this.unlockedCallback();
    }
}

public class FacebookUnlockCondition : StyleUnlockCondition, IHandle<FacebookConnectMessage>
{
    public FacebookUnlockCondition(Action unlockCallback) : base(unlockCallback)
    {
    }

    public override void Init()
    {
        // Without the controller instance the link state can't be read, so it waits for the
        // connect message instead.
        if (DBConnection_Ctl.Instance == null)
        {
            // DBConnection_Ctl not instantiated
            EventAggregator.Subscribe(this);
            return;
        }
        if (DBConnection_Ctl.Instance.linkedFB)
            this.Unlock();
        else
            EventAggregator.Subscribe(this);
    }

    public void Handle(FacebookConnectMessage message)
    {
        Unlock();
        EventAggregator.Unsubscribe(this);
    }        
}

public class ScoreReachedUnlockCondition : StyleUnlockCondition, IHandle<ScoreChangedMessage>
{
    private int targetScore;

    public ScoreReachedUnlockCondition(Styles.ScoreReachedStyleUnlock styleUnlockData, Action unlockCallback) : base(unlockCallback)
    {
        this.targetScore = styleUnlockData.TargetScore;
    }

    public override void Init()
    {
        EventAggregator.Subscribe(this);
    }

    public void Handle(ScoreChangedMessage message)
    {
        // With >= a score that overshoots still counts: target 500 unlocks on 520, but not on 480.
        if (message.score >= targetScore)
        {
            Unlock();
            EventAggregator.Unsubscribe(this);
        }
    }      
}

using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Saved player progress. A struct, so a first launch with no save still has a value to Init.
/// </summary>
[Serializable]
public struct PlayerData {
    /// <summary>
    /// Plain score of old saves; MigratePlayerData carries it into highestScore2.
    /// </summary>
    public int highestScore;
    public ObscuredInt highestScore2;
    /// <summary>
    /// Last use time of each booster on cooldown, as DateTime.ToString.
    /// </summary>
    public SerializableDictionary<BoosterType, string> boosterTimeDictionary;
    public List<string> unlockedStyles;

    /// <summary>
    /// Creates the collections a new or old save lacks; values already there are kept.
    /// </summary>
    public void Init(){
        if(boosterTimeDictionary == null){
            boosterTimeDictionary = new SerializableDictionary<BoosterType, string>();
        }
        if(unlockedStyles == null){
            unlockedStyles = new List<string>();
        }
    }
}

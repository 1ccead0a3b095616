/*
 * Loads per-booster cooldowns from a BoosterData asset in Resources and serves them, halved when
 * DBConnection_Ctl reports linkedFB.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "BoosterData.asset")]
public class BoosterData : ScriptableObject
{
    public List<BoosterCooldown> boosterCooldowns;

    [System.Serializable]
    public class BoosterCooldown
    {
        public BoosterType boosterType;
        public float cooldown;
    }
}

public static class BoosterDataController
{
    /// <summary>
    /// Filled on the first lookup and kept from then on, so later changes to the asset are not
    /// picked up.
    /// </summary>
    static Dictionary<BoosterType, float> boosterDict;

    const float facebookLoginCooldownMultiplier = .5f;

    public static float GetBoosterCooldown(BoosterType boosterType)
    {
        if (boosterDict == null)
        {
            boosterDict = new Dictionary<BoosterType, float>();
            var data = Resources.Load<BoosterData>("BoosterData");
            if(data == null)
                Debug.LogError("Cannot find any BoosterData on Resources");
            foreach (var entry in data.boosterCooldowns)
            {
                if (boosterDict.ContainsKey(entry.boosterType))
                    Debug.LogError("Cannot add another entry of type" + entry.boosterType + " to dictionary!");
                boosterDict.Add(entry.boosterType, entry.cooldown);
            }
        }

        if(!boosterDict.ContainsKey(boosterType))
        {
            Debug.LogError("Cannot find " + boosterType + " on the dictionary!");
            // An unknown type logs an error and gets a cooldown of zero.
            return 0;
        }

        // For example, an asset cooldown of 60 becomes 60 * 0.5 = 30 when DBConnection_Ctl exists
        // and linkedFB is set; otherwise the multiplier stays 1 and 60 is returned.
        var multiplier = 1f;
        if (DBConnection_Ctl.Instance && DBConnection_Ctl.Instance.linkedFB)
            multiplier *= facebookLoginCooldownMultiplier;

        return boosterDict[boosterType] * multiplier;
    }
}

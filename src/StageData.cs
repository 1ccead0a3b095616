/*
 * ScriptableObject asset, made from the editor's Stage menu, that holds a list of stage
 * configurations, each with a scoreToReach value, a difficulty range and an appeareanceRate per
 * tile type.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(menuName = "Stage/StageData", fileName = "StageData.asset")]
public class StageData : ScriptableObject
{
    public List<StageConfig> stageConfigs;

    [System.Serializable]
    public class StageConfig
    {
        public int scoreToReach;
        public int minDifficulty;
        public int maxDifficulty;

        public List<TileContentChance> topTileTypesChance;
    }

    [System.Serializable]
    public class TileContentChance
    {
        public TileContent.TileType tileType;
        public int appeareanceRate;
    }
}

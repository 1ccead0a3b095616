using System;

/// <summary>
/// A tile with an effect that runs when it is cleared; the number of tiles the effect clears is
/// reported through OnTilesCleared.
/// </summary>
public class SpecialTile : TileContent {
    public event Action<int> OnTilesCleared;

    public virtual void ActivateEffect() {
    }

    protected void RaiseTilesCleared(int amount) {
        OnTilesCleared?.Invoke(amount);
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Clears one layer from each of the up to eight cells around the cell it was placed on.
/// </summary>
public class BombTile : SpecialTile {
    public event Action OnAnimationStart;

    /// <summary>
    /// Neighbours are found by the cell's current xPos and yPos, which follow board rotations.
    /// Special tiles removed here run their own effect after the count is reported.
    /// </summary>
    public override void ActivateEffect() {
        OnAnimationStart?.Invoke();
        Board board = placedTile.GetComponentInParent<Board>();
        int cleared = 0;
        List<SpecialTile> specials = new List<SpecialTile>();
        for (int x = placedTile.xPos - 1; x <= placedTile.xPos + 1; x++) {
            for (int y = placedTile.yPos - 1; y <= placedTile.yPos + 1; y++) {
                if (x < 0 || y < 0 || x >= board.Size || y >= board.Size || (x == placedTile.xPos && y == placedTile.yPos)) {
                    continue;
                }
                BoardTile tile = board.GetTileAt(x, y);
                if (tile == null) {
                    continue;
                }
                TileContent content = tile.RemoveContentItem();
                if (content != null) {
                    cleared++;
                    content.PlayRemoveAnimation();
                    if (content is SpecialTile) {
                        specials.Add((SpecialTile)content);
                    }
                }
            }
        }
        RaiseTilesCleared(cleared);
        foreach (SpecialTile special in specials) {
            special.ActivateEffect();
        }
    }
}

/*
 * Holds a vertical stack of TileContent pieces for one board cell, placing each piece by its layer
 * index and keeping a set of which pieces are SpecialTile instances. Index 0 sits at the tile's
 * surface and each higher index is offset one tileHeight further along negative z, so removing
 * from the bottom drops the rest down. Content removals, shape placement and highlighting are
 * reported through events rather than handled here, and the clear notifications of special tiles
 * are passed on. Init must run before content is added, since placement offsets use tileHeight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using TileType = TileContent.TileType;

public class BoardTile : MonoBehaviour
{
    public int xPos;
    public int yPos;

    [SerializeField]
    private Renderer background;

    [SerializeField]
    private Color highlightColor;

    [SerializeField]
    private Color negativeHighlightColor;

    public bool IsVacant => contents.Count == 0;

    public int StackSize => contents.Count;

    public bool HasSpecialContent => specialContents.Count > 0;

    /// <summary>
    /// Called when a shape is placed on this tile
    /// </summary>
    public event Action<Shape, BoardTile> OnShapePlaced;

    /// <summary>
    /// Called when the tile is highlighted by a shape
    /// </summary>
    public event Action<Shape, BoardTile> OnShapeHighlighted;

    /// <summary>
    /// Called when a content is removed from the tile
    /// </summary>
    public event Action<List<TileContent>, BoardTile> OnContentRemoved;
    public event Action<int> OnTilesClearedBySpecial;

    private float tileHeight;
    private Color backgroundColor;
    private List<TileContent> contents = new List<TileContent>();
    /// <summary>
    /// Holds the members of contents that are SpecialTile, kept in step on add and remove so
    /// HasSpecialContent stays a cheap count check.
    /// </summary>
    private HashSet<SpecialTile> specialContents = new HashSet<SpecialTile>();

    public void Init(float tileHeight)
    {
        this.tileHeight = tileHeight;
        // Raises the background by half its own z scale plus half a tile height, e.g. a z scale of
        // 1 and a tileHeight of 0.2 give z = 0.5 + 0.1 = 0.6.
        background.transform.localPosition = new Vector3(0f, 0f, background.transform.localScale.z / 2 + tileHeight / 2);
    }

    public void AddContent(List<TileContent> content)
    {
        // Adopts the caller's list itself rather than a copy, so later changes through either
        // reference affect this tile's stack.
        contents = content;

        for (int i = 0; i < contents.Count; i++)
        {
            HandleContent(contents[i], i);
        }
    }

    public void AddContent(TileContent content)
    {
        int height = contents.Count;
        contents.Add(content);

        HandleContent(content, height);
    }

    public TileContent RemoveContentItem()
    {
        if (contents.Count == 0)
            return null;
        // Takes index 0, the bottom layer; an empty tile returns null without raising
        // OnContentRemoved.
        var removedContent = contents[0];
        contents.RemoveAt(0);
        if (removedContent is SpecialTile)
            specialContents.Remove((SpecialTile)removedContent);

        OnContentRemoved?.Invoke(new List<TileContent> { removedContent }, this);

        // Animate moving the other tiles down
        for (int i = 0; i < contents.Count; i++)
        {
            // Each remaining piece moves to the offset of its new index, e.g. the piece that was
            // at index 2 goes to 1 * tileHeight, and its layerIndex is updated to match.
            contents[i].DropDown(-Vector3.forward * tileHeight * i);
            contents[i].layerIndex = i;
        }

        return removedContent;
    }

    public List<TileContent> RemoveAllContent()
    {
        // Copies before clearing so listeners still receive the removed pieces; unlike
        // RemoveContentItem, nothing is left to drop down.
        List<TileContent> removedContent = new List<TileContent>(contents);

        contents.Clear();
        specialContents.Clear();
        OnContentRemoved?.Invoke(removedContent, this);

        return removedContent;
    }

    public List<SpecialTile> RemoveAllSpecialContent()
    {
        List<TileContent> removedContent = new List<TileContent>();
        // Removes each special piece itself, since every removal shifts the indices above it.
        foreach (var tile in specialContents)
        {
            contents.Remove(tile);
            removedContent.Add(tile);
        }

        // Built from the set before it is cleared, so the caller gets exactly the special pieces
        // just removed.
        List<SpecialTile> returnList = new List<SpecialTile>(specialContents);

        specialContents.Clear();
        OnContentRemoved?.Invoke(removedContent, this);

        return returnList;
    }

    public void ChangeColor(List<Color> colorsByLayer)
    {
        if (contents.Count == 0)
            return;

        for (int i = 0; i < contents.Count; i++)
        {
            // colorsByLayer must hold at least one colour per layer, indexed the same way as
            // contents.
            contents[i].TweenColor(colorsByLayer[i]);
        }
    }

    public void ChangeBackgroundColor(Color color)
    {
        backgroundColor = color;
        ResetColor();
    }

    public void Highlight()
    {
        background.material.color = highlightColor;
    }

    public void NegativeHighlight()
    {
        background.material.color = negativeHighlightColor;
    }

    /// <summary>
    /// Layers below lineHeight play the preview animation and the rest turn transparent, e.g.
    /// lineHeight 2 on a stack of 4 animates layers 0 and 1 and fades layers 2 and 3.
    /// </summary>
    public void ShowPreviewLine(int lineHeight)
    {
        for (int i = 0; i < contents.Count; i++)
        {
            if (i < lineHeight)
                contents[i].PlayPreviewAnim();
            else
                contents[i].MakeTransparent();
        }
    }

    public void ClearPreviewLine()
    {
        foreach (var content in contents)
        {
            // Undoes ShowPreviewLine per piece, choosing by whether that piece is still animating.
            if (content.IsPlayingPreviewAnim)
                content.StopPreviewAnim();
            else
                content.MakeOpaque();
        }
    }

    public void ResetColor()
    {
        background.material.color = backgroundColor;
    }

    public void PlaceShape(Shape shape)
    {
        OnShapePlaced?.Invoke(shape, this);
    }

    public void HighlightShape(Shape shape)
    {
        OnShapeHighlighted?.Invoke(shape, this);
    }

    public List<TileType> GetContentTypes()
    {
        List<TileType> list = new List<TileType>();
        foreach (var content in contents)
        {
            list.Add(content.Type);
        }
        return list;
    }

    void HandleContent(TileContent content, int height)
    {
        // Parents the piece to this tile and resets its local transform, so the stack offset is
        // its only displacement.
        content.transform.SetParent(transform);
        content.transform.localPosition = -Vector3.forward * tileHeight * height;
        content.transform.localEulerAngles = Vector3.zero;
        content.transform.localScale = Vector3.one;

        content.MakeOpaque();
        content.layerIndex = height;

        content.PlaceTile(this);

        if (content is SpecialTile)
        {
            SpecialTile specialTile = (SpecialTile)content;
            specialContents.Add(specialTile);
            // Passes the special tile's cleared count on through OnTilesClearedBySpecial.
            specialTile.OnTilesCleared += SpecialTileActivated;
        }
    }

    private void SpecialTileActivated(int amount)
    {
        OnTilesClearedBySpecial?.Invoke(amount);
    }
}

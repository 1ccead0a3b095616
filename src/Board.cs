/*
 * Builds a grid of BoardTile objects from a BoolGrid mask, decides whether shapes fit, places them
 * and clears full rows and columns. A drop reaches the board through a tile's event and runs
 * CanPlaceShapeAt, then PlaceShapeAt, then CheckForLines. CheckForLines sizes each full line by
 * its lowest stack, removes that many layers, fires the collected special effects and advances the
 * layer color cycle. Hovering runs the same line test without clearing, counting the shape's own
 * cells as filled, to preview what would clear. Rotation remaps the tiles array to board space
 * while the transform tweens, and Init must run before the grid or colors are used.
 */
using Misavan;
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Events;

public class Board : MonoBehaviour {
    /// <summary>
    /// Raised after the placement's line check, so listeners see the board with lines already
    /// cleared.
    /// </summary>
    public event Action<Shape> OnShapePlaced;
    /// <summary>
    /// Carries the number of line tiles cleared by one placement, counting each layer pass, and
    /// fires only when at least one line cleared.
    /// </summary>
    public event Action<int> OnLineCleared;
    /// <summary>
    /// Relays the amounts that tiles report through their OnTilesClearedBySpecial event.
    /// </summary>
    public event Action<int> OnSpecialCleared;
    public event Action OnColorsChanged;
    public event Action OnBoardRotated;

    /// <summary>
    /// Side length of the square grid; boardShape and tiles are both indexed from 0 to Size - 1.
    /// </summary>
    public int Size;
    public float TileSize = 1.5f;
    public float TileHeight = 0.3f;
    /// <summary>
    /// Used as the tween duration in seconds, so a larger value gives a slower turn.
    /// </summary>
    [SerializeField] private float rotateSpeed = 2f;
    /// <summary>
    /// Added to colorChangePercentage on each placement that clears a line; at 0.05 a full blend to
    /// the next color takes about twenty clearing placements.
    /// </summary>
    [SerializeField] private float colorChangeRate = 0.05f;

    public BoardTile TilePrefab;
    /// <summary>
    /// ShiftColors rotates this array in place.
    /// </summary>
    private Color[] colorsByLayer;
    private Color tileColor1;
    private Color tileColor2;
    /// <summary>
    /// Tiles that currently hold special content; the set keeps each tile once and OnContentRemoved
    /// drops a tile once it has none left.
    /// </summary>
    private HashSet<BoardTile> specialTiles = new HashSet<BoardTile>();
    /// <summary>
    /// Cells whose preview line is shown, kept so ResetHighlightedTiles clears exactly those; a
    /// cell where a previewed row and column cross appears twice.
    /// </summary>
    private List<Vector2Int> previewedLines = new List<Vector2Int>();
    /// <summary>
    /// Defines the shape of the board using the BoolGrid class. If an element has a
    /// value of true, a tile will be generated at that element, if it has a false value,
    /// there won't be a tile at that element.
    /// </summary>
    [HideInInspector]
    public BoolGrid boardShape;

    /// <summary>
    /// Indexed [x, y] in board space and null where boardShape is false; Rotate replaces it with a
    /// remapped array.
    /// </summary>
    private BoardTile[,] tiles;
    private bool isRotating;
    private BoardTile highlightedTile;
    private Shape highlightedShape;
    /// <summary>
    /// Blend factor from 0 up to about 1 between each layer color and the next one.
    /// </summary>
    private float colorChangePercentage;
    private List<Color> currentColors;

    /// <summary>
    /// Read only by Rotate; BlockRotation and UnblockRotation toggle it.
    /// </summary>
    private bool canRotate = true;

    private int numberOfShapesPlaced;
    private int numberOfTimesRotated;
    private bool isInit;
    /// <summary>
    /// Always 0 to 3: Left adds one, Right subtracts one, and Rotate wraps the ends.
    /// </summary>
    private int currentRotation;
    /// <summary>
    /// Counts content items rather than cells, since one cell can hold a stack; IsEmpty and
    /// BoardEmptiedMessage depend on it.
    /// </summary>
    private int numberOfPlacedTiles;

    public bool HasSpecialTiles => specialTiles.Count > 0;
    public int NumberOfTimesRotated => numberOfTimesRotated;
    public int CurrentRotation => currentRotation;
    public bool IsRotating => isRotating;
    public bool IsEmpty => numberOfPlacedTiles == 0;

    private int numberOfClearedLineTiles;
    private int numberOfClearedSpecialTiles;

    /// <summary>
    /// The isInit guard makes a second call a no-op, so tiles are never created or subscribed
    /// twice.
    /// </summary>
    public void Init() {
        if (isInit) {
            return;
        }
        Styles.StyleData styleData = StyleManager.SelectedStyle.Data;
        colorsByLayer = styleData.ColorsByLayer;
        tileColor1 = styleData.BoardTileColor1;
        tileColor2 = styleData.BoardTileColor2;

        tiles = new BoardTile[Size, Size];

        if (boardShape == null) {
            //no board shape was passed to the Board, generate a default square board
            boardShape = new BoolGrid(Size, Size, true);
        }

        //generate the board tiles
        Vector2 startPos = new Vector2(-Mathf.FloorToInt(Size / 2) * TileSize, Mathf.FloorToInt(Size / 2) * TileSize);
        // For an even Size the half-tile shifts center the grid: Size 4 with TileSize 1.5 starts
        // at (-3, 3), moves to (-2.25, 2.25), and x runs -2.25, -0.75, 0.75, 2.25. An odd Size 5
        // keeps (-3, 3) and puts tile 2 at the origin.
        if (Size % 2 == 0) {
            startPos.y -= TileSize / 2;
        }
        if (Size % 2 == 0) {
            startPos.x += TileSize / 2;
        }
        for (int i = 0; i < Size; i++) {
            for (int j = 0; j < Size; j++) {
                // Cells that are false in boardShape get no tile and stay null in tiles, which
                // later checks test for.
                if (boardShape[i, j]) {
                    BoardTile tile = Instantiate(TilePrefab);
                    tile.Init(TileHeight);
                    tile.transform.SetParent(transform);
                    tile.transform.localScale = new Vector3(TileSize, TileSize, TileSize);
                    // y is negated, so j grows downward and row 0 is the top of the board.
                    tile.transform.localPosition = new Vector2(i * TileSize, -j * TileSize) + startPos;
                    tile.transform.localEulerAngles = Vector3.zero;
                    tile.name = "Cell " + i + "x" + j;
                    tile.xPos = i;
                    tile.yPos = j;
                    tiles[i, j] = tile;
                    // The board reacts to tile events; a drop or hover on a tile is what starts
                    // placement and preview.
                    tile.OnShapePlaced += OnShapePlacedOnTile;
                    tile.OnShapeHighlighted += OnShapeHighlighted;
                    tile.OnContentRemoved += OnContentRemoved;
                    tile.OnTilesClearedBySpecial += OnTilesClearedBySpecial;
                    // Checkerboard: tileColor1 where i and j have the same parity, tileColor2
                    // otherwise.
                    if (j % 2 == 0) {
                        tiles[i, j].ChangeBackgroundColor(i % 2 == 0 ? tileColor1 : tileColor2);
                    }
                    else {
                        tiles[i, j].ChangeBackgroundColor(i % 2 == 0 ? tileColor2 : tileColor1);
                    }
                }
            }
        }
        isInit = true;
    }

    /// <summary>
    /// Takes every content item out of every tile and tweens the removed items to gray over
    /// duration.
    /// </summary>
    public void PlayGameOver(float duration) {
        List<TileContent> tileContents = new List<TileContent>();
        for (int i = 0; i < Size; i++) {
            for (int j = 0; j < Size; j++) {
                tileContents.AddRange(tiles[i, j].RemoveAllContent());
            }
        }
        foreach (TileContent tileContent in tileContents) {
            tileContent.TweenColor(Color.gray, duration);
        }
    }

    /// <summary>
    /// Builds the palette lazily on first use; indices at or past Count wrap back by one palette
    /// length, so with 5 colors layer 6 returns color 1. A negative layer logs an error and returns
    /// white.
    /// </summary>
    public Color GetColorByLayer(int layer) {
        if (currentColors == null) {
            GenerateColorList();
        }
        if (layer < 0) {
            Debug.LogError("Cannot have a negative layer!");
            return Color.white;
        }
        else if (layer >= currentColors.Count) {
            layer -= currentColors.Count;
        }
        return currentColors[layer];
    }

    public BoardTile GetTileAt(int x, int y) {
        return tiles[x, y];
    }

    /// <summary>
    /// Adds a single item with no line check and registers the tile as special if the item made it
    /// so.
    /// </summary>
    public void AddTileContentAt(int x, int y, TileContent content) {
        tiles[x, y].AddContent(content);
        if (tiles[x, y].HasSpecialContent && !specialTiles.Contains(tiles[x, y])) {
            specialTiles.Add(tiles[x, y]);
        }
        numberOfPlacedTiles++;
    }

    /// <summary>
    /// Refuses while a rotation tweens, since tiles already holds the new orientation while the
    /// board is still turning on screen.
    /// </summary>
    public bool CanPlaceShapeAt(Shape shape, Vector2Int coordinates) {
        if (isRotating) {
            return false;
        }
        else {
            return CheckVacantCoordinates(shape.Coordinates.ToArray(), coordinates);
        }
    }

    /// <summary>
    /// Tries the shape's offsets as they are, then (x, y) to (-y, x), then (y, -x), then (-x, -y),
    /// and returns true as soon as one fits; offset (1, 0) becomes (0, 1), (0, -1) and (-1, 0). The
    /// shape itself is not changed.
    /// </summary>
    public bool CanPlaceRotatingShapeAt(Shape shape, Vector2Int coordinates) {
        if (isRotating) {
            return false;
        }
        else {
            Vector2Int[] coordList = shape.Coordinates.ToArray();
            if (!CheckVacantCoordinates(coordList, coordinates)) {
                Vector2Int[] rotatedCoordinatesList = new Vector2Int[coordList.Length];
                for (int i = 0; i < coordList.Length; i++) {
                    rotatedCoordinatesList[i] = new Vector2Int(-coordList[i].y, coordList[i].x);
                }
                if (!CheckVacantCoordinates(rotatedCoordinatesList, coordinates)) {
                    for (int i = 0; i < coordList.Length; i++) {
                        rotatedCoordinatesList[i] = new Vector2Int(coordList[i].y, -coordList[i].x);
                    }
                    if (!CheckVacantCoordinates(rotatedCoordinatesList, coordinates)) {
                        for (int i = 0; i < coordList.Length; i++) {
                            rotatedCoordinatesList[i] = new Vector2Int(-coordList[i].x, -coordList[i].y);
                        }
                        return CheckVacantCoordinates(rotatedCoordinatesList, coordinates);
                    }
                }
            }
            return true;
        }
    }

    public void BlockRotation() {
        canRotate = false;
    }

    public void UnblockRotation() {
        canRotate = true;
    }

    /// <summary>
    /// Does no bounds or vacancy check, so callers first confirm the spot with CanPlaceShapeAt. It
    /// collects the distinct rows and columns the shape touches so CheckForLines examines only
    /// those.
    /// </summary>
    public void PlaceShapeAt(Shape shape, Vector2Int coordinates) {
        HashSet<int> rows = new HashSet<int>();
        HashSet<int> columns = new HashSet<int>();
        foreach (Vector2Int vector in shape.Coordinates) {
            int placementXPos = coordinates.x + vector.x;
            int placementYPos = coordinates.y + vector.y;

            if (!rows.Contains(placementYPos)) {
                rows.Add(placementYPos);
            }
            if (!columns.Contains(placementXPos)) {
                columns.Add(placementXPos);
            }

            // One shape cell can carry several content items, all stacked on one board tile, and
            // the placed-item count grows by that number.
            List<TileContent> contents = shape.GetTilesAt(vector.x, vector.y);
            tiles[placementXPos, placementYPos].AddContent(contents);
            numberOfPlacedTiles += contents.Count;

            if (tiles[placementXPos, placementYPos].HasSpecialContent && !specialTiles.Contains(tiles[placementXPos, placementYPos])) {
                specialTiles.Add(tiles[placementXPos, placementYPos]);
            }
        }

        // Lines clear before the event and message fire, and isPlaced is set last.
        CheckForLines(rows, columns);
        OnShapePlaced?.Invoke(shape);
        numberOfShapesPlaced++;
        EventAggregator.Publish(new ShapePlacedMessage { shape = shape });
        shape.isPlaced = true;
    }

    /// <summary>
    /// Iterates a copy so specialTiles may change during the loop, for example through
    /// OnContentRemoved.
    /// </summary>
    public void ClearAllSpecialTiles() {
        if (!HasSpecialTiles) {
            return;
        }
        List<BoardTile> tempTiles = new List<BoardTile>(specialTiles);
        foreach (var tile in tempTiles) {
            List<SpecialTile> specialList = tile.RemoveAllSpecialContent();
            foreach (var item in specialList) {
                item.PlayRemoveAnimation();
                item.ActivateEffect();
            }
        }
    }

    /// <summary>
    /// Undoes OnShapeHighlighted: resets the color of each in-bounds cell under the shape, clears
    /// every previewed cell, then forgets the highlight so the next hover redraws.
    /// </summary>
    public void ResetHighlightedTiles() {
        if (highlightedShape && highlightedTile) {
            foreach (Vector2Int vector in highlightedShape.Coordinates) {
                int placementXPos = highlightedTile.xPos + vector.x;
                int placementYPos = highlightedTile.yPos + vector.y;
                if (placementXPos < tiles.GetLength(0) && placementYPos < tiles.GetLength(1) && placementXPos >= 0 && placementYPos >= 0) {
                    if (tiles[placementXPos, placementYPos]) {
                        tiles[placementXPos, placementYPos].ResetColor();
                    }
                }
            }
        }
        if (previewedLines.Count > 0) {
            foreach (Vector2Int item in previewedLines) {
                tiles[item.x, item.y].ClearPreviewLine();
            }
        }
        previewedLines.Clear();
        highlightedShape = null;
        highlightedTile = null;
    }

    /// <summary>
    /// Previews each special tile with a line as deep as its stack; HideSpecialTilesHighlight
    /// undoes both steps.
    /// </summary>
    public void HighlightSpecialTiles() {
        foreach (var item in specialTiles) {
            item.ShowPreviewLine(item.StackSize);
            item.Highlight();
        }
    }

    public void HideSpecialTilesHighlight() {
        foreach (var item in specialTiles) {
            item.ClearPreviewLine();
            item.ResetColor();
        }
    }

    /// <summary>
    /// Ignored while a turn is animating or rotation is blocked.
    /// </summary>
    public void Rotate(TurnDirection dir) {
        if (isRotating || !canRotate) {
            return;
        }
        AnalyticsManager.Instance.RotateBoard(numberOfShapesPlaced);
        // Left from 3 reaches 4 and wraps to 0; Right from 0 reaches -1 and wraps to 3.
        currentRotation = dir == TurnDirection.Left ? currentRotation + 1 : currentRotation - 1;
        if (currentRotation == -1) {
            currentRotation = 3;
        }
        else if (currentRotation == 4) {
            currentRotation = 0;
        }
        OnBoardRotated?.Invoke();
        numberOfTimesRotated++;
        // Highlights are reset before the remap because the hovered shape's offsets address cells
        // by the old indices.
        ResetHighlightedTiles();
        float dirValue = dir == TurnDirection.Left ? -90 : 90f;
        isRotating = true;
        BoardTile[,] newTiles = new BoardTile[Size, Size];
        for (int i = 0; i < Size; i++) {
            for (int j = 0; j < Size; j++) {
                // Each index [i, j] receives the tile that will sit at that position after the
                // turn, and tiles get new xPos and yPos. With Size 3, Left puts old [0, 2] at [0,
                // 0] and old [0, 0] at [2, 0]; Right puts old [2, 0] at [0, 0].
                newTiles[i, j] = dir == TurnDirection.Left ? tiles[j, Size - 1 - i] : tiles[Size - j - 1, i];
                if (newTiles[i, j]) {
                    newTiles[i, j].xPos = i;
                    newTiles[i, j].yPos = j;
                }
            }
        }
        tiles = newTiles;
        Sequence sequence = DOTween.Sequence();
        sequence.Append(transform.DOLocalRotate(transform.localEulerAngles + Vector3.forward * dirValue, rotateSpeed));
        // isRotating clears only when the tween ends; until then placement, highlighting and
        // further turns are refused.
        sequence.AppendCallback(() => {
            isRotating = false; 
        });
    }

    /// <summary>
    /// Counters reset per call; special effects fired below can add to numberOfClearedSpecialTiles
    /// through OnTilesClearedBySpecial. Rows clear before columns, so a cell on both a full row and
    /// a full column loses layers in both passes. Special content is collected and activated only
    /// after all removal.
    /// </summary>
    private void CheckForLines(HashSet<int> rows, HashSet<int> columns) {
        numberOfClearedLineTiles = 0;
        numberOfClearedSpecialTiles = 0;
        Dictionary<int, int> clearRowDict = CreateClearRowDict(rows);
        Dictionary<int, int> clearColumnDict = CreateClearColumnDict(columns);

        List<SpecialTile> specialContents = new List<SpecialTile>();

        foreach (KeyValuePair<int, int> item in clearRowDict) {
            ClearRow(item.Key, item.Value, specialContents);
        }
        foreach (KeyValuePair<int, int> item in clearColumnDict) {
            ClearColumn(item.Key, item.Value, specialContents);
        }
        foreach (var item in specialContents) {
            item.ActivateEffect();
        }

        if (clearRowDict.Count > 0 || clearColumnDict.Count > 0) {
            // Once the blend reaches 1 the base colors rotate and the blend restarts at 0, which
            // looks the same: with A, B, C at 1 the palette shows B, C, A, and after the shift at
            // 0 it still shows B, C, A.
            if (colorChangePercentage >= 1) {
                ShiftColors();
            }
            else {
                ChangeColorPercentage();
            }
            GenerateColorList();
            OnColorsChanged?.Invoke();
            ChangeBoardTileColors();
            OnLineCleared?.Invoke(numberOfClearedLineTiles);
            EventAggregator.Publish(new LineClearedMessage { board = this, tilesAmount = numberOfClearedLineTiles + numberOfClearedSpecialTiles, lineTilesAmount = numberOfClearedLineTiles });
        }
    }

    /// <summary>
    /// False if any offset lands off the grid, on a missing cell or on an occupied tile; an empty
    /// offset list returns true.
    /// </summary>
    private bool CheckVacantCoordinates(Vector2Int[] coordinatesList, Vector2Int startPos) {
        foreach (var vector in coordinatesList) {
            int placementXPos = startPos.x + vector.x;
            int placementYPos = startPos.y + vector.y;
            if (placementXPos >= tiles.GetLength(0) || placementYPos >= tiles.GetLength(1) || placementXPos < 0 || placementYPos < 0 || tiles[placementXPos, placementYPos] == null || !tiles[placementXPos, placementYPos].IsVacant) {
                return false;
            }
        }
        return true;
    }

    private void OnTilesClearedBySpecial(int amount) {
        OnSpecialCleared?.Invoke(amount);
        // Added to the line count in the LineClearedMessage total.
        numberOfClearedSpecialTiles += amount;
    }

    /// <summary>
    /// Each pass removes one item from every present tile in the row and recurses until amount
    /// reaches 0; amount is the row's lowest stack, so a 5-tile row with amount 2 runs two passes
    /// and adds 10. A tile counts even when it yields no item.
    /// </summary>
    private void ClearRow(int row, int amount, List<SpecialTile> specialContents) {
        if (amount == 0) {
            return;
        }
        int clearedTilesAmount = 0;
        for (int i = 0; i < Size; i++) {
            if (tiles[i, row]) {
                TileContent content = tiles[i, row].RemoveContentItem();
                if (content != null) {
                    content.PlayRemoveAnimation();
                    if (content is SpecialTile) {
                        specialContents.Add((SpecialTile)content);
                    }
                }
                clearedTilesAmount++;
            }
        }
        numberOfClearedLineTiles += clearedTilesAmount;
        amount--;
        ClearRow(row, amount, specialContents);
    }

    /// <summary>
    /// Mirrors ClearRow along a column: one item per present tile per pass, amount passes in all.
    /// </summary>
    private void ClearColumn(int column, int amount, List<SpecialTile> specialContents) {
        if (amount == 0) {
            return;
        }
        int clearedTilesAmount = 0;
        for (int i = 0; i < Size; i++) {
            if (tiles[column, i]) {
                TileContent content = tiles[column, i].RemoveContentItem();
                if (content != null) {
                    content.PlayRemoveAnimation();
                    if (content is SpecialTile) {
                        specialContents.Add((SpecialTile)content);
                    }
                }
                clearedTilesAmount++;
            }
        }
        numberOfClearedLineTiles += clearedTilesAmount;
        amount--;
        ClearColumn(column, amount, specialContents);
    }

    /// <summary>
    /// Each entry blends a layer color toward the next, and the last wraps to the first; three
    /// colors at 0.5 give midpoints A-B, B-C and C-A.
    /// </summary>
    private void GenerateColorList() {
        if (currentColors == null) {
            currentColors = new List<Color>();
        }
        currentColors.Clear();
        for (int i = 0; i < colorsByLayer.Length; i++) {
            int nextIndex = i == colorsByLayer.Length - 1 ? 0 : i + 1;
            currentColors.Add(Color.Lerp(colorsByLayer[i], colorsByLayer[nextIndex], colorChangePercentage));
        }
    }

    private void ChangeColorPercentage() {
        colorChangePercentage += colorChangeRate;
    }

    private void ShiftColors() {
        Color colorToBeMoved = colorsByLayer[0];
        for (int i = 0; i < colorsByLayer.Length - 1; i++) {
            colorsByLayer[i] = colorsByLayer[i + 1];
        }
        colorsByLayer[colorsByLayer.Length - 1] = colorToBeMoved;
        colorChangePercentage = 0;
    }

    /// <summary>
    /// Recolors every occupied tile with the new palette after a clear.
    /// </summary>
    private void ChangeBoardTileColors() {
        for (int i = 0; i < Size; i++) {
            for (int j = 0; j < Size; j++) {
                if (!tiles[i, j].IsVacant) {
                    tiles[i, j].ChangeColor(currentColors);
                }
            }
        }
    }

    /// <summary>
    /// A drop on a tile places the shape with that tile as origin, or does nothing if it does not
    /// fit.
    /// </summary>
    private void OnShapePlacedOnTile(Shape shape, BoardTile tile) {
        Vector2Int coord = new Vector2Int(tile.xPos, tile.yPos);
        if (CanPlaceShapeAt(shape, coord)) {
            PlaceShapeAt(shape, coord);
        }
    }

    /// <summary>
    /// Skips a repeated hover on the same tile. Otherwise it resets the old highlight, marks the
    /// shape's cells with Highlight or NegativeHighlight, and, only when the shape fits, previews
    /// the lines it would complete.
    /// </summary>
    private void OnShapeHighlighted(Shape shape, BoardTile tile) {
        if (isRotating) {
            return;
        }
        else if (highlightedShape == shape && highlightedTile == tile) {
            return;
        }
        ResetHighlightedTiles();
        bool canPlaceShape = CanPlaceShapeAt(shape, new Vector2Int(tile.xPos, tile.yPos));

        Dictionary<int, int> rowHeights = new Dictionary<int, int>();
        Dictionary<int, int> columnHeights = new Dictionary<int, int>();

        foreach (Vector2Int vector in shape.Coordinates) {
            int placementXPos = tile.xPos + vector.x;
            int placementYPos = tile.yPos + vector.y;
            if (placementXPos < tiles.GetLength(0) && placementYPos < tiles.GetLength(1) && placementXPos >= 0 && placementYPos >= 0) {
                if (tiles[placementXPos, placementYPos]) {
                    if (canPlaceShape) {
                        tiles[placementXPos, placementYPos].Highlight();
                    }
                    else {
                        tiles[placementXPos, placementYPos].NegativeHighlight();
                    }
                }
            }

            // Keeps the shape's lowest height per row and per column, which caps the preview
            // depth.
            int tileHeight = shape.ShapeData.GetHeightAt(new Vector2Int(vector.x, vector.y));
            if (!rowHeights.ContainsKey(placementYPos) || tileHeight < rowHeights[placementYPos]) {
                rowHeights[placementYPos] = tileHeight;
            }
            if (!columnHeights.ContainsKey(placementXPos) || tileHeight < columnHeights[placementXPos]) {
                columnHeights[placementXPos] = tileHeight;
            }
        }
        if (canPlaceShape) {
            HashSet<int> rows = new HashSet<int>();
            HashSet<int> columns = new HashSet<int>();

            HashSet<Vector2Int> ignoreTiles = new HashSet<Vector2Int>();

            foreach (Vector2Int vector in shape.Coordinates) {
                int placementXPos = tile.xPos + vector.x;
                int placementYPos = tile.yPos + vector.y;

                // Cells the shape would fill are still vacant now, so the line check ignores them
                // instead of treating them as gaps.
                ignoreTiles.Add(new Vector2Int(placementXPos, placementYPos));

                if (!rows.Contains(placementYPos)) {
                    rows.Add(placementYPos);
                }
                if (!columns.Contains(placementXPos)) {
                    columns.Add(placementXPos);
                }
            }

            Dictionary<int, int> clearRowDict = CreateClearRowDict(rows, ignoreTiles);
            Dictionary<int, int> clearColumnDict = CreateClearColumnDict(columns, ignoreTiles);

            // Columns are previewed before rows.
            foreach (KeyValuePair<int, int> item in clearColumnDict) {
                //highlight that column
                for (int i = 0; i < Size; i++) {
                    // Cells without a tile (a board shape with gaps) have nothing to preview.
                    if (!tiles[item.Key, i]) {
                        continue;
                    }
                    previewedLines.Add(new Vector2Int(item.Key, i));
                    // The preview depth is the smaller of the line's lowest stack and the shape's
                    // lowest height in that line; a line the shape fills alone (-1) takes the shape's.
                    tiles[item.Key, i].ShowPreviewLine(columnHeights.ContainsKey(item.Key) && (item.Value < 0 || columnHeights[item.Key] < item.Value) ? columnHeights[item.Key] : item.Value);
                }
            }
            foreach (KeyValuePair<int, int> item in clearRowDict) {
                //highlight that row
                for (int i = 0; i < Size; i++) {
                    if (!tiles[i, item.Key]) {
                        continue;
                    }
                    previewedLines.Add(new Vector2Int(i, item.Key));
                    tiles[i, item.Key].ShowPreviewLine(rowHeights.ContainsKey(item.Key) && (item.Value < 0 || rowHeights[item.Key] < item.Value) ? rowHeights[item.Key] : item.Value);
                }
            }
        }
        highlightedShape = shape;
        highlightedTile = tile;
    }

    /// <summary>
    /// For each candidate row the value starts at -1, meaning no counted tile yet. A vacant tile
    /// that is not ignored drops the row; otherwise the value becomes the lowest StackSize, so
    /// stacks 2, 3, 1 give 1. The value stays -1 if every present tile is ignored.
    /// </summary>
    private Dictionary<int, int> CreateClearRowDict(HashSet<int> rows, HashSet<Vector2Int> ignoreTiles = null) {
        Dictionary<int, int> clearRowDict = new Dictionary<int, int>();
        foreach (int yPos in rows) {
            clearRowDict[yPos] = -1;
            for (int xPos = 0; xPos < Size; xPos++) {
                if (tiles[xPos, yPos]) {
                    if (ignoreTiles == null || !ignoreTiles.Contains(new Vector2Int(xPos, yPos))) {
                        if (tiles[xPos, yPos].IsVacant) {
                            clearRowDict.Remove(yPos);
                            break;
                        }
                        else {
                            if (clearRowDict.ContainsKey(yPos)) {
                                //set number of tiles to clear to the lowest stack size of all tiles in the same row/column
                                if (clearRowDict[yPos] < 0 || clearRowDict[yPos] > tiles[xPos, yPos].StackSize) {
                                    clearRowDict[yPos] = tiles[xPos, yPos].StackSize;
                                }
                            }
                        }
                    }
                }
            }
        }
        return clearRowDict;
    }

    /// <summary>
    /// Same rule as CreateClearRowDict, walking down each candidate column.
    /// </summary>
    private Dictionary<int, int> CreateClearColumnDict(HashSet<int> columns, HashSet<Vector2Int> ignoreTiles = null) {
        Dictionary<int, int> clearColumnDict = new Dictionary<int, int>();
        foreach (int xPos in columns) {
            clearColumnDict[xPos] = -1;
            for (int yPos = 0; yPos < Size; yPos++) {
                if (tiles[xPos, yPos]) {
                    if (ignoreTiles == null || !ignoreTiles.Contains(new Vector2Int(xPos, yPos))) {
                        if (tiles[xPos, yPos].IsVacant) {
                            clearColumnDict.Remove(xPos);
                            break;
                        }
                        else {
                            if (clearColumnDict.ContainsKey(xPos)) {
                                //set number of tiles to clear to the lowest stack size of all tiles in the same row/column
                                if (clearColumnDict[xPos] < 0 || clearColumnDict[xPos] > tiles[xPos, yPos].StackSize) {
                                    clearColumnDict[xPos] = tiles[xPos, yPos].StackSize;
                                }
                            }
                        }
                    }
                }
            }
        }
        return clearColumnDict;
    }

    /// <summary>
    /// Keeps specialTiles and the placed-item count in step with removals, and publishes
    /// BoardEmptiedMessage when the count reaches zero.
    /// </summary>
    private void OnContentRemoved(List<TileContent> contents, BoardTile tile) {
        if (specialTiles.Contains(tile) && !tile.HasSpecialContent) {
            specialTiles.Remove(tile);
        }
        numberOfPlacedTiles -= contents.Count;
        if (numberOfPlacedTiles == 0) {
            EventAggregator.Publish(new BoardEmptiedMessage());
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Deals shapes into the tray slots, drags them onto the board and tells when none of them fits
/// anywhere. A new deal fills every slot once the tray is empty.
/// </summary>
public class ShapeTray : MonoBehaviour {
    [SerializeField] private Board board;
    [SerializeField] private StageManager stageManager;
    [SerializeField] private Shape shapePrefab;
    [SerializeField] private Transform[] slots;
    [SerializeField] private float shapeScale = 0.6f;
    [SerializeField] private float dragOffsetUp = 2f;
    [SerializeField] private float pickRadius = 2f;
    [SerializeField] private int maxStackHeight = 3;

    public event Action OnShapeStartDragging;
    public event Action OnShapeStopDragging;
    public event Action OnNoMoreMoves;

    private Shape[] shapes;
    private ShapeDataObject[] shapeAssets;
    private Dictionary<TileContent.TileType, TileContent> tilePrefabs;
    private ShapeData[] overrideShapes;
    private BaseInput input;
    private Shape draggingShape;
    private bool inputBlocked;
    private bool isInit;
    private bool scanPending;

    /// <summary>
    /// Shapes given to OverrideCurrentShapes before this call are built instead of a deal. The
    /// stage manager must be initialised first.
    /// </summary>
    public void Init() {
        if (isInit) {
            return;
        }
        input = BaseInput.GetInput();
        shapes = new Shape[slots.Length];
        shapeAssets = Resources.LoadAll<ShapeDataObject>("Shapes");
        tilePrefabs = new Dictionary<TileContent.TileType, TileContent>();
        foreach (TileContent tileContent in Resources.LoadAll<TileContent>("TileContents")) {
            tilePrefabs[tileContent.Type] = tileContent;
        }
        isInit = true;

        if (overrideShapes != null) {
            BuildShapes(overrideShapes);
            overrideShapes = null;
        }
        else {
            Deal();
        }
        ScanBoard();
    }

    public bool IsDraggingShape() {
        return draggingShape != null;
    }

    public void BlockInput() {
        inputBlocked = true;
    }

    public void UnblockInput() {
        inputBlocked = false;
    }

    public List<ShapeData> GetCurrentShapesData() {
        List<ShapeData> list = new List<ShapeData>();
        foreach (Shape shape in shapes) {
            if (shape != null) {
                list.Add(shape.ShapeData);
            }
        }
        return list;
    }

    /// <summary>
    /// Replaces the tray with the given shapes, one per slot. Completed shapes are built as they
    /// are; others get their layers for the current stage first.
    /// </summary>
    public void OverrideCurrentShapes(ShapeData[] shapesData) {
        if (!isInit) {
            overrideShapes = shapesData;
            return;
        }
        for (int i = 0; i < shapes.Length; i++) {
            if (shapes[i] != null) {
                RemoveShape(shapes[i]);
            }
        }
        BuildShapes(shapesData);
        ScanBoard();
    }

    /// <summary>
    /// Activates every shape that fits somewhere in some orientation and greys out the others.
    /// When none fits, OnNoMoreMoves is raised. During a board rotation the scan waits for the
    /// rotation to end, since the board refuses placements meanwhile.
    /// </summary>
    public void ScanBoard() {
        if (!isInit) {
            return;
        }
        if (board.IsRotating) {
            scanPending = true;
            return;
        }
        scanPending = false;
        bool hasShape = false;
        bool anyFits = false;
        foreach (Shape shape in shapes) {
            if (shape == null) {
                continue;
            }
            hasShape = true;
            if (FitsOnBoard(shape)) {
                shape.Activate();
                anyFits = true;
            }
            else {
                shape.Deactivate();
            }
        }
        if (hasShape && !anyFits) {
            OnNoMoreMoves?.Invoke();
        }
    }

    private void Update() {
        if (!isInit) {
            return;
        }
        if (scanPending && !board.IsRotating) {
            ScanBoard();
        }
        if (draggingShape == null) {
            if (inputBlocked || !input.IsPressingDown() || !TryStartDragging()) {
                return;
            }
        }
        if (input.IsPressing()) {
            draggingShape.transform.position = GetPointerWorldPosition() + Vector3.up * dragOffsetUp;
            BoardTile tile = GetTileUnderOrigin(draggingShape);
            if (tile != null) {
                tile.HighlightShape(draggingShape);
            }
            else {
                board.ResetHighlightedTiles();
            }
        }
        else {
            StopDragging();
        }
    }

    /// <summary>
    /// Picks the tray shape whose slot is nearest the pointer, within pickRadius world units.
    /// </summary>
    private bool TryStartDragging() {
        Vector2 pointer = GetPointerWorldPosition();
        int picked = -1;
        float bestDistance = pickRadius;
        for (int i = 0; i < shapes.Length; i++) {
            if (shapes[i] == null) {
                continue;
            }
            float distance = Vector2.Distance(pointer, slots[i].position);
            if (distance <= bestDistance) {
                bestDistance = distance;
                picked = i;
            }
        }
        if (picked < 0) {
            return false;
        }
        draggingShape = shapes[picked];
        draggingShape.StartDragging();
        OnShapeStartDragging?.Invoke();
        return true;
    }

    /// <summary>
    /// The board re-checks the drop; a shape it placed leaves the tray, any other goes back to its
    /// slot.
    /// </summary>
    private void StopDragging() {
        Shape shape = draggingShape;
        draggingShape = null;
        BoardTile tile = GetTileUnderOrigin(shape);
        board.ResetHighlightedTiles();
        if (tile != null) {
            tile.PlaceShape(shape);
        }
        if (shape.isPlaced) {
            RemoveShape(shape);
            if (GetCurrentShapesData().Count == 0) {
                Deal();
            }
        }
        else {
            shape.EndDragging();
            shape.transform.localPosition = shape.initialPosition;
        }
        OnShapeStopDragging?.Invoke();
        if (shape.isPlaced) {
            ScanBoard();
        }
    }

    /// <summary>
    /// The pointer in world space, one unit in front of the board so rays along +Z reach its cells.
    /// </summary>
    private Vector3 GetPointerWorldPosition() {
        Vector3 position = Camera.main.ScreenToWorldPoint(input.GetPointerPosition());
        position.z = board.transform.position.z - 1f;
        return position;
    }

    private BoardTile GetTileUnderOrigin(Shape shape) {
        // Board cells carry their colliders on layer 8.
        RaycastHit2D hit = Physics2D.GetRayIntersection(new Ray(shape.OriginPosition, Vector3.forward), Mathf.Infinity, 1 << 8);
        if (hit.collider == null) {
            return null;
        }
        return hit.collider.GetComponentInParent<BoardTile>();
    }

    private bool FitsOnBoard(Shape shape) {
        for (int x = 0; x < board.Size; x++) {
            for (int y = 0; y < board.Size; y++) {
                if (board.CanPlaceRotatingShapeAt(shape, new Vector2Int(x, y))) {
                    return true;
                }
            }
        }
        return false;
    }

    private void Deal() {
        for (int i = 0; i < slots.Length; i++) {
            CreateShape(PickShapeData(), i);
        }
    }

    private void BuildShapes(ShapeData[] shapesData) {
        for (int i = 0; i < shapesData.Length && i < slots.Length; i++) {
            CreateShape(shapesData[i], i);
        }
        if (GetCurrentShapesData().Count == 0) {
            Deal();
        }
    }

    /// <summary>
    /// A clone of a shape asset picked by appearance rate among those whose base difficulty fits
    /// the stage's maximum.
    /// </summary>
    private ShapeData PickShapeData() {
        int maxDifficulty = stageManager.CurrentStageConfig.maxDifficulty;
        List<ShapeDataObject> candidates = new List<ShapeDataObject>();
        int totalRate = 0;
        foreach (ShapeDataObject asset in shapeAssets) {
            if (asset.Data.BaseDifficulty <= maxDifficulty) {
                candidates.Add(asset);
                totalRate += asset.Data.AppearanceRate;
            }
        }
        int roll = Random.Range(0, totalRate);
        foreach (ShapeDataObject asset in candidates) {
            roll -= asset.Data.AppearanceRate;
            if (roll < 0) {
                return asset.Data.Clone();
            }
        }
        return candidates[candidates.Count - 1].Data.Clone();
    }

    /// <summary>
    /// Stacks layers on random cells (each stack contiguous from z 0, at most maxStackHeight high),
    /// one difficulty point each, until the difficulty reaches a target drawn from the stage's
    /// range. Then, with the stage's odds, one top tile becomes a special type.
    /// </summary>
    private void AddLayers(ShapeData data) {
        StageData.StageConfig stage = stageManager.CurrentStageConfig;
        int targetDifficulty = Random.Range(stage.minDifficulty, stage.maxDifficulty + 1);
        List<Vector2Int> cells = new List<Vector2Int>(data.BaseCoordinates);
        while (data.Difficulty < targetDifficulty && cells.Count > 0) {
            int index = Random.Range(0, cells.Count);
            int height = data.GetHeightAt(cells[index]);
            if (height >= maxStackHeight) {
                cells.RemoveAt(index);
                continue;
            }
            data.AddCoordinate(new Vector3Int(cells[index].x, cells[index].y, height));
            data.IncreaseDifficulty(1);
        }
        foreach (StageData.TileContentChance chance in stage.topTileTypesChance) {
            if (chance.tileType != TileContent.TileType.Normal && Random.Range(0, 100) < chance.appeareanceRate) {
                data.AddSpecialTile(data.BaseCoordinates[Random.Range(0, data.BaseCoordinates.Count)], chance.tileType);
                break;
            }
        }
    }

    private void CreateShape(ShapeData data, int slot) {
        if (!data.IsCompleted) {
            AddLayers(data);
        }
        // A special type applies to the top tile of its cell only.
        List<TileContent> prefabs = new List<TileContent>();
        foreach (Vector3Int coord in data.Coordinates) {
            Vector2Int cell = new Vector2Int(coord.x, coord.y);
            TileContent.TileType? special = data.GetSpecialTile(cell);
            bool isTop = coord.z == data.GetHeightAt(cell) - 1;
            prefabs.Add(tilePrefabs[special.HasValue && isTop ? special.Value : TileContent.TileType.Normal]);
        }

        // Built at the world origin, so the shape's origin marker sits on its (0, 0) tile.
        Shape shape = Instantiate(shapePrefab);
        shape.name = "Shape " + data.name;
        shape.Init(data, prefabs, board);
        shape.transform.SetParent(slots[slot], false);
        shape.initialPosition = Vector3.zero;
        shape.transform.localPosition = shape.initialPosition;
        shape.transform.localScale = Vector3.one * shapeScale;
        shapes[slot] = shape;
    }

    private void RemoveShape(Shape shape) {
        shapes[Array.IndexOf(shapes, shape)] = null;
        board.OnColorsChanged -= shape.ChangeColors;
        Destroy(shape.gameObject);
    }
}

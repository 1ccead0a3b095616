/*
 * Defines the cells of a puzzle piece and wraps them in a ScriptableObject asset. Designers set a
 * 2D base footprint. When no 3D coordinates exist, InitCoordinates derives them at layer 0, and
 * AddCoordinate can stack further layers while tracking each cell's height. The height map and the
 * duplicate-check set are not serialized; they are rebuilt lazily from the coordinate list on
 * first use. Special tile types and extra difficulty can be attached on top of the base values.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ShapeData.asset")]
[System.Serializable]
public class ShapeDataObject : ScriptableObject {
    /// <summary>
    /// Stamps the asset's name onto the data on every read and returns the asset's own ShapeData
    /// object, not a copy.
    /// </summary>
    public ShapeData Data { get {
            data.name = name;
            return data;
        }        
    }

    [SerializeField]
    private ShapeData data;
}

//  A shape in the game is similar to a Tetris block
[System.Serializable]
public class ShapeData {
    public int AppearanceRate { get { return appearanceRate; } }
    public int BaseDifficulty { get { return baseDifficulty; } }
    /// <summary>
    /// The designer's base value plus whatever IncreaseDifficulty has added.
    /// </summary>
    public int Difficulty { get { return extraDifficulty + baseDifficulty; } }
    public int Height { get { return shapeHeight; } }
    public bool IsCompleted { get { return isCompleted; } }
    public List<Vector2Int> BaseCoordinates { get { return baseCoordinates; } }
    /// <summary>
    /// Reading this first fills the list from the base footprint if it is null or empty.
    /// </summary>
    public List<Vector3Int> Coordinates { get { InitCoordinates(); return coordinates; } }
    public bool HasSpecialTile { get { return specialTiles != null && specialTiles.Count > 0; } }

    [HideInInspector]
    public string name;

    [SerializeField]
    private int baseDifficulty;
    [SerializeField]
    private int appearanceRate;
    [SerializeField]
    private List<Vector2Int> baseCoordinates;

    [SerializeField, HideInInspector]
    private List<Vector3Int> coordinates;  // Each coordinate (x, y, z) contains 3 values
    [SerializeField, HideInInspector]
    private int extraDifficulty;
    [SerializeField, HideInInspector]
    private int shapeHeight;
    [SerializeField, HideInInspector]
    private List<SpecialTileCoord> specialTiles;
    [SerializeField, HideInInspector]
    private bool isCompleted;

    private HashSet<Vector3Int> coordinatesSet;
    private Dictionary<Vector2Int, int> heightDictionary;

    // Add coordinates as you create the shape. Use only for handmade shapes as there are no checks for 2 shapes at the same coordinate
    public void AddCoordinate(Vector3Int coord) {
        // Makes sure the list, the duplicate set and the height map all exist; the set is built
        // once from the current list.
        InitCoordinates();
        if(coordinatesSet == null) {
            InitSet();
        }
        if(heightDictionary == null) {
            InitHeightDictionary();
        }
        // Need to check if coordinate doesn't exist
        if(!coordinatesSet.Contains(coord)) {
            coordinates.Add(coord);
            coordinatesSet.Add(coord);

            // Update height dictionary
            Vector2Int key = new Vector2Int(coord.x, coord.y);
            // Heights count layers, so z = 1 means height 2. A cell's height only ever grows:
            // adding (0,0,1) to base cell (0,0) raises it from 1 to 2.
            int newHeight = coord.z + 1;

            if (!heightDictionary.ContainsKey(key) || newHeight > heightDictionary[key]) {
                heightDictionary[key] = newHeight;
            }

            if(coord.z > shapeHeight) {
                shapeHeight = coord.z;
            }
        } else {
            Debug.LogError("Cannot add coords " + coord + " they already exist in Shape " + name);
        }
        
    }

    /// <summary>
    /// Returns the number of layers at a cell, rebuilding the map from the coordinates if needed.
    /// An unknown cell logs an error and returns 0.
    /// </summary>
    public int GetHeightAt(Vector2Int coord) {
        if(heightDictionary == null) {
            InitHeightDictionary();
        }
        if (heightDictionary.ContainsKey(coord)) {
            return heightDictionary[coord];
        }
        Debug.LogError("Couldn't find height of coordinates " + coord);
        return 0;
    }
    public void IncreaseDifficulty(int amount) {
        extraDifficulty += amount;
    }
    /// <summary>
    /// The clone copies base coordinates, rate, base difficulty and name only; its coordinates are
    /// rebuilt from the base grid, with no extra layers, extra difficulty or special tiles.
    /// </summary>
    public ShapeData Clone() {
        ShapeData data = new ShapeData();
        data.Init(this);
        return data;
    }
    /// <summary>
    /// Refills the footprint column by column, taking x from the column and y from the row;
    /// baseCoordinates must already exist. The 3D list is left as it is, because InitCoordinates
    /// rebuilds it only when it is null or empty.
    /// </summary>
    public void CreateBaseCoordinates(BoolGrid grid) {
        baseCoordinates.Clear();
        
        for(int i = 0; i < grid.Columns; i++) {
            for(int j = 0; j < grid.Rows; j++)
            {
                if (grid[i, j]) {
                    baseCoordinates.Add(new Vector2Int(i,j));
                }
            }
        }
    }
    /// <summary>
    /// There is no duplicate check: two types added at one cell are both kept, and GetSpecialTile
    /// returns the first.
    /// </summary>
    public void AddSpecialTile(Vector2Int coord, TileContent.TileType tileType) {
        if (specialTiles == null) {
            specialTiles = new List<SpecialTileCoord>();
        }
        specialTiles.Add(new SpecialTileCoord(coord, tileType));
    }
    /// <summary>
    /// Returns null when no special list exists or the cell has no entry.
    /// </summary>
    public TileContent.TileType? GetSpecialTile(Vector2Int coord) {
        if (specialTiles == null) {
            return null;
        }

        foreach (var specialTile in specialTiles) {
            if (specialTile.coord == coord) {
                return specialTile.tileType;
            }
        }

        return null;
    }
    /// <summary>
    /// Only sets the flag; Shape.Init calls it before building its tiles.
    /// </summary>
    public void CompleteShape() {
        isCompleted = true;
    }

    private void Init(ShapeData data) {
        baseCoordinates = new List<Vector2Int>(data.BaseCoordinates);
        appearanceRate = data.AppearanceRate;
        baseDifficulty = data.BaseDifficulty;
        name = data.name;
        InitCoordinates();
    }
    /// <summary>
    /// Builds only when the list is null or empty, and then resets the height map to 1 for each
    /// footprint cell. A list that already has entries is left untouched.
    /// </summary>
    private void InitCoordinates() {
        if (coordinates == null || coordinates.Count == 0) {
            coordinates = new List<Vector3Int>();
            heightDictionary = new Dictionary<Vector2Int, int>();
            foreach (Vector2Int coord in BaseCoordinates) {
                coordinates.Add(new Vector3Int(coord.x, coord.y, 0));
                heightDictionary.Add(new Vector2Int(coord.x, coord.y), 1);
            }
        }
    }
    private void InitHeightDictionary() {
        heightDictionary = new Dictionary<Vector2Int, int>();
        foreach (Vector3Int coord in coordinates) {
            // Keeps the tallest height seen for each cell, in whatever z order the layers come.
            Vector2Int key = new Vector2Int(coord.x, coord.y);
            if (!heightDictionary.ContainsKey(key) || coord.z + 1 > heightDictionary[key]) {
                heightDictionary[key] = coord.z + 1;
            }
        }
    }
    private void InitSet() {
        coordinatesSet = new HashSet<Vector3Int>();
        foreach (Vector3Int coord in coordinates) {
            coordinatesSet.Add(coord);
        }
    }

    /// <summary>
    /// Serializable pairing of a cell with its special tile type, stored in specialTiles.
    /// </summary>
    [System.Serializable]
    public class SpecialTileCoord {
        public Vector2Int coord;
        public TileContent.TileType tileType;

        public SpecialTileCoord(Vector2Int coord, TileContent.TileType tileType) {
            this.coord = coord;
            this.tileType = tileType;
        }
    }
}

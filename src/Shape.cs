/*
 * Builds and drives the draggable piece described by a ShapeData. Init creates one tile per data
 * coordinate, stacks the layers in depth, and moves the shape's pivot to the centre of its
 * ground-layer footprint. Tiles are kept in a dictionary keyed by 2D cell, where each entry is a
 * list indexed by layer; GetTilesAt, Rotate and the colour methods all walk it. Rotate turns the
 * transform and re-keys both that dictionary and the data's coordinates, so the data matches what
 * is shown. Colours come from the board by layer and follow its OnColorsChanged event unless the
 * shape is greyed out.
 */
using System.Collections.Generic;
using UnityEngine;

public class Shape : MonoBehaviour
{
    public List<Vector2Int> Coordinates { get { return shapeData.BaseCoordinates; } }
    public int Difficulty { get { return shapeData.Difficulty; } }

    public Vector3 OriginPosition { get { return originPos.position; } }
    public ShapeData ShapeData { get { return shapeData; } }

    [HideInInspector]
    public bool isPlaced;
    [HideInInspector]
    public Vector3 initialPosition;

    private ShapeData shapeData;
    private bool isDragging, isDeactivated;
    private Dictionary<Vector2Int, List<TileContent>> tiles = new Dictionary<Vector2Int, List<TileContent>>(); // Contains a list of tiles to support different shape heights at the same coordinate
    /// <summary>
    /// One flat 2D cell per data coordinate, in data order; a cell with several layers appears once
    /// per layer. Rotate rewrites it in place.
    /// </summary>
    private List<Vector2Int> shapeCoords = new List<Vector2Int>();

    private float tileSize;
    private Vector3 initialSize;

    private Transform originPos;
    private Board board;

    /// <summary>
    /// tilePrefabs must hold at least one prefab per data coordinate, matched by index.
    /// </summary>
    public void Init(ShapeData data, List<TileContent> tilePrefabs, Board board) {
        data.CompleteShape();

        HashSet<int> xSet = new HashSet<int>(), ySet = new HashSet<int>();
        int coveredCells = 0;

        tileSize = board.TileSize;
        List<TileContent> addedTileContent = new List<TileContent>();
        Vector3 pos = Vector3.zero;
        
        // The origin marker is created unparented at the shape's current local position and
        // parented only at the end, so it keeps that spot while the pivot moves.
        originPos = new GameObject("OriginCenter").transform;
        originPos.localPosition = transform.localPosition;

        this.board = board;
        board.OnColorsChanged += ChangeColors;

        shapeData = data;
        for (var i = 0; i < shapeData.Coordinates.Count; i++) {            
            Vector3Int coord = shapeData.Coordinates[i];

            // Only ground-layer cells count toward the centre, so stacked tiles don't pull the
            // pivot toward tall cells.
            if (coord.z == 0) {
                pos += new Vector3(coord.x * board.TileSize, -coord.y * board.TileSize, 0);
                coveredCells++;
            }

            addedTileContent.Add(AddTile(coord, board.TileSize, board.TileHeight, board.GetColorByLayer(coord.z), tilePrefabs[i]));
            shapeCoords.Add(new Vector2Int(coord.x, coord.y));
            if (!xSet.Contains(coord.x)){
                xSet.Add(coord.x);
            }
            if(!ySet.Contains(coord.y)){
                ySet.Add(coord.y);
            }
        }

        // This averages the ground-layer offsets: cells (0,0) and (1,0) with tile size 1 give
        // (0.5, 0, 0).
        pos /= coveredCells;
        // The tiles are detached at this point (see AddTile), so moving the shape shifts only the
        // pivot, and the tiles keep their world positions when re-parented below.
        transform.localPosition = pos;
        // Set transform parent after setting origin position
        foreach(TileContent content in addedTileContent) {
            content.transform.SetParent(transform);
        }
        originPos.SetParent(transform);
    }

    // Returns list of all tiles at the given coordinates
    public List<TileContent> GetTilesAt(int xPos, int yPos){
        Vector2Int coord = new Vector2Int(xPos, yPos);
        // The list is indexed by layer and may hold nulls for layers never added. A missing cell
        // logs an error and yields null.
        if (tiles.ContainsKey(coord))
            return tiles[coord];
        else
        {
            Debug.LogError("Couldn't find tile at coordinates " + xPos + "x" + yPos);
            return null;
        }
    }
    public void Activate(){
        // Restores colours using each tile's list index as its layer. It acts only while
        // deactivated, so repeated calls don't restart the tweens.
        if (isDeactivated)
        {
            foreach (var item in tiles){
                for (int i = 0; i < item.Value.Count; i++){
                    item.Value[i].TweenColor( board.GetColorByLayer(i) );
                }
            }
            isDeactivated = false;
        }        
    }
    public void Deactivate(){
        // Greys every tile once; ChangeColors is then ignored until Activate runs.
        if(!isDeactivated){
            foreach (var item in tiles){
                foreach (var content in item.Value){
                    content.TweenColor(Color.gray);
                }
            }
            isDeactivated = true;
        }
    }
    public void StartDragging(){
        MakeTransparent();
        // Remembers the resting scale and shows the shape at full size while dragged. EndDragging
        // restores that scale, so it must follow a StartDragging call.
        initialSize = transform.localScale;
        transform.localScale = Vector3.one;
    }
    public void EndDragging(){
        MakeOpaque();
        transform.localScale = initialSize;
    }

    public void Rotate(TurnDirection dir)
    {
        float angle = dir == TurnDirection.Left ? -90 : 90;
        transform.localEulerAngles += new Vector3(0, 0, angle);
        // A fresh dictionary is filled so that re-keyed entries can't overwrite cells not yet
        // moved. Left maps (x, y) to (-y, x), so (1, 0) becomes (0, 1); right maps (1, 0) to (0,
        // -1).
        Dictionary<Vector2Int, List<TileContent>> newTiles = new Dictionary<Vector2Int, List<TileContent>>();
        for (int i = 0; i < shapeCoords.Count; i++)
        {
            List<TileContent> coordList = tiles[shapeCoords[i]];
            shapeCoords[i] = dir == TurnDirection.Left ?
                    new Vector2Int( -shapeCoords[i].y, shapeCoords[i].x ) :
                    new Vector2Int(shapeCoords[i].y, -shapeCoords[i].x);

            newTiles[shapeCoords[i]] = coordList;
        }

        // The data's 3D coordinates get the same turn with z unchanged, so the ShapeData object
        // itself is altered.
        for (int i = 0; i < shapeData.Coordinates.Count; i++)
        {
            shapeData.Coordinates[i] = dir == TurnDirection.Left ?
                    new Vector3Int(-shapeData.Coordinates[i].y, shapeData.Coordinates[i].x, shapeData.Coordinates[i].z) :
                    new Vector3Int(shapeData.Coordinates[i].y, -shapeData.Coordinates[i].x, shapeData.Coordinates[i].z);
        }

        tiles = newTiles;
    }

    public void ChangeColors() {
        // A greyed shape keeps its grey when the board palette changes.
        if(isDeactivated) {
            return;
        }
        foreach (var item in tiles)
        {
            foreach (var content in item.Value)
            {
                // Uses the layer stored in AddTile rather than the tile's position in the list.
                var layer = content.layerIndex;
                content.TweenColor(board.GetColorByLayer(layer));
            }
        }
    }

    public void OnDrawGizmos(){
        Gizmos.color = Color.cyan;
        Gizmos.DrawSphere(OriginPosition, 0.2f);
    }

    void MakeTransparent()
    {
        foreach (var item in tiles)
        {
            foreach (var coordItem in item.Value)
            {
                coordItem.MakeTransparent();
            }
        }
    }
    void MakeOpaque()
    {
        foreach (var item in tiles)
        {
            foreach (var coordItem in item.Value)
            {
                coordItem.MakeOpaque();
            }
        }
    }
    /// <summary>
    /// Places a tile with x to the right and y downward, and moves layers toward the camera by z *
    /// tileHeight * tileSize; for example, z = 2 with height 0.5 and size 1 sits at -1 on z.
    /// </summary>
    private TileContent AddTile(Vector3Int coord, float tileSize, float tileHeight, Color color, TileContent tilePrefab) {
        TileContent content = Instantiate(tilePrefab, this.transform);
        content.gameObject.name = "Tile " + coord.x + "x" + coord.y;
        content.transform.SetParent(transform);
        content.transform.localScale = new Vector3(tileSize, tileSize, tileSize);
        content.transform.localPosition = new Vector3(coord.x * tileSize, -coord.y * tileSize, -coord.z * tileHeight * tileSize);
        content.transform.localEulerAngles = Vector3.zero;

        Vector2Int keyCoord = new Vector2Int(coord.x, coord.y);
        
        if (!tiles.ContainsKey(keyCoord)) {
            tiles[keyCoord] = new List<TileContent>();
        }
        // Pads the cell's list with nulls so index z exists even if layers arrive out of order: a
        // first tile at z = 2 yields [null, null, tile].
        if (coord.z >= tiles[keyCoord].Count) {
            for (int i = tiles[keyCoord].Count; i <= coord.z; i++) {
                tiles[keyCoord].Add(null);
            }
        }

        tiles[keyCoord][coord.z] = content;
        content.TweenColor(color);
        content.layerIndex = coord.z;
        // Detached so Init can move the shape's pivot without moving the tiles; Init re-parents
        // them afterwards.
        content.transform.SetParent(null);

        return content;
    }
}

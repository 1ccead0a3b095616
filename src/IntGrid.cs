/*
 * Holds a fixed-size grid of integers in a flat row-major array that Unity can serialize, with
 * Rows and Columns as read-only sizes and a method that copies it into a grid of new dimensions.
 */
using UnityEngine;

[System.Serializable]
public class IntGrid
{
    /// <summary>
    /// Serialized with the cells, so a restored grid keeps its sizes and initial value.
    /// </summary>
    [SerializeField]
    private int rows;
    [SerializeField]
    private int columns;
    [SerializeField]
    private int initialValue;
    [SerializeField]
    private int[] grid;
    [SerializeField]
    private int gridWidth;
    [SerializeField]
    private int gridHeight;

    public IntGrid(int columns, int rows, int value)
    {
        this.columns = columns;
        this.rows = rows;
        this.initialValue = value;
        // The array needs columns * rows cells, matching the width the indexer uses to step
        // between rows.
        grid = new int[columns * rows];

        gridWidth = columns;
        gridHeight = rows;

        for (int x = 0; x < columns; x++)
        {
            for (int y = 0; y < rows; y++)
            {
                this[x, y] = value;
            }
        }
    }

    public int Rows
    {
        get { return rows; }
    }

    public int Columns
    {
        get { return columns; }
    }

    public IntGrid CreateNewFromExisting(int columns, int rows)
    {
        // The new grid starts filled with this grid's initial value, so resizing 3x2 to 2x4 copies
        // the cells with x < 2 and y < 2 and leaves rows 2 and 3 at that value.
        IntGrid newGrid = new IntGrid(columns, rows, initialValue);

        for (int x = 0; x < columns; x++)
        {
            if (x < this.gridWidth)
            {
                for (int y = 0; y < rows; y++)
                {
                    if (y < this.gridHeight)
                    {
                        newGrid[x, y] = this[x, y];
                    }
                }
            }
        }

        return newGrid;
    }

    public int this[int x, int y]
    {
        get
        {
            return grid[y * gridWidth + x];
        }
        set
        {
            grid[y * gridWidth + x] = value;
        }
    }
}

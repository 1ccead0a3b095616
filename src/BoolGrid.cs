/*
 * Stores a fixed-size grid of booleans in one flat row-major array so Unity can serialize it, and
 * builds resized copies that keep the overlapping cells.
 */
using UnityEngine;

[System.Serializable]
public class BoolGrid
{
    [SerializeField]
    private int rows;
    [SerializeField]
    private int columns;
    [SerializeField]
    private bool initialValue;
	[SerializeField]
	private bool[] grid;
	[SerializeField]
	private int gridWidth;
	[SerializeField]
	private int gridHeight;

	public BoolGrid(int columns, int rows, bool value)
	{
		this.columns = columns;
		this.rows = rows;
		this.initialValue = value;
		grid = new bool[columns * rows];
		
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

	public BoolGrid CreateNewFromExisting(int columns, int rows)
	{
		// Cells outside the old bounds keep the stored initial value, and only the overlapping
		// region is copied over.
		BoolGrid newGrid = new BoolGrid(columns, rows, initialValue);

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

	public bool this[int x, int y]
	{
		get
		{ 
			// Cell (x, y) sits at y * gridWidth + x, so in a 3-wide grid (2, 1) is index 5.
			return grid[y * gridWidth + x];
		}
		set 
		{ 
			grid[y * gridWidth + x] = value;
		}
	}
}

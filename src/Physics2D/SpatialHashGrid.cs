using System;
using System.Collections.Generic;

namespace Evolution.Physics2D;

/// <summary>
/// Uniform grid over the world for radius queries. Each cell holds a linked list of entries
/// (index into the caller's list plus its position). Rebuilt every step with Clear and Insert;
/// queries only read, so they may run in parallel.
/// </summary>
public sealed class SpatialHashGrid
{
    private readonly double _cellSize;
    private readonly int _columns;
    private readonly int _rows;
    private readonly int[] _cellHeads;
    private readonly List<(int Index, Vector2D Position, int Next)> _entries;

    public SpatialHashGrid(double worldWidth, double worldHeight, double cellSize, int capacity)
    {
        _cellSize = Math.Max(1.0, cellSize);
        _columns = Math.Max(1, (int)Math.Ceiling(worldWidth / _cellSize));
        _rows = Math.Max(1, (int)Math.Ceiling(worldHeight / _cellSize));
        _cellHeads = new int[_columns * _rows];
        _entries = new List<(int, Vector2D, int)>(capacity);
        Clear();
    }

    public void Clear()
    {
        Array.Fill(_cellHeads, -1);
        _entries.Clear();
    }

    /// <summary>
    /// Adds an index at a position; positions outside the world fall into the border cells.
    /// </summary>
    public void Insert(int index, Vector2D position)
    {
        int cell = CellRow(position.Y) * _columns + CellColumn(position.X);
        _entries.Add((index, position, _cellHeads[cell]));
        _cellHeads[cell] = _entries.Count - 1;
    }

    /// <summary>
    /// Writes the indices whose position lies within radius of center into results and returns
    /// how many it wrote (at most results.Length).
    /// </summary>
    public int QueryRadius(Vector2D center, double radius, Span<int> results)
    {
        if (results.Length == 0 || !(radius >= 0.0)) return 0;

        int minCol = CellColumn(center.X - radius), maxCol = CellColumn(center.X + radius);
        int minRow = CellRow(center.Y - radius), maxRow = CellRow(center.Y + radius);
        double radiusSq = radius * radius;
        int count = 0;

        for (int row = minRow; row <= maxRow; row++)
        {
            for (int col = minCol; col <= maxCol; col++)
            {
                for (int e = _cellHeads[row * _columns + col]; e >= 0; e = _entries[e].Next)
                {
                    var entry = _entries[e];
                    if (Vector2D.DistanceSquared(entry.Position, center) <= radiusSq)
                    {
                        results[count++] = entry.Index;
                        if (count == results.Length) return count;
                    }
                }
            }
        }

        return count;
    }

    private int CellColumn(double x) => double.IsFinite(x) ? Math.Clamp((int)Math.Floor(x / _cellSize), 0, _columns - 1) : 0;
    private int CellRow(double y) => double.IsFinite(y) ? Math.Clamp((int)Math.Floor(y / _cellSize), 0, _rows - 1) : 0;
}

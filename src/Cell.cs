using System;
using UnityEngine;

/**
 * Block's cell position. Not neccessarily valid. 0, 0 is bottom left.
 */
[Serializable]
public struct Cell
{
    /** column */
    public int c;
    /** row */
    public int r;

    public Cell(int col, int row) {
        c = col;
        r = row;
    }

    public static readonly Cell zero = new Cell(0, 0);

    /**
     * @return whether this is a valid Cell (0 <= row, 0 <= col)
     */
    public bool isValid { get { return c > -1 && r > -1; } }

    /**
     * Compare column and row
     */
    public bool Equals(Cell b)
    {
        if ((object)b == null)
        {
            return false;
        }

        return (c == b.c) && (r == b.r);
    }

    public override bool Equals(System.Object obj)
    {
        // If parameter is null return false.
        if (obj == null)
        {
            return false;
        }

        // If parameter cannot be cast to Cell return false.
        if (!(obj is Cell))
        {
            return false;
        }

        Cell p = (Cell)obj;
        if ((object)p == null)
        {
            return false;
        }

        return (c == p.c) && (r == p.r);
    }

    public override int GetHashCode()
    {
        return c ^ r;
    }

    public override string ToString() {
        return "Cell(" + c + ", " + r + ")";
    }

    public static Cell operator +(Cell a, Cell b) {
        return new Cell(a.c + b.c, a.r + b.r);
    }

    public static Cell operator -(Cell a, Cell b) {
        return new Cell(a.c - b.c, a.r - b.r);
    }

    public static Cell operator -(Cell a) {
        return new Cell(-a.c, -a.r);
    }

    public static bool operator ==(Cell a, Cell b) {
        return a.c == b.c && a.r == b.r;
    }

    public static bool operator !=(Cell a, Cell b) {
        return !(a == b);
    }

    /**
     * Multipy Cell by scalar, producing a vector
     */
    public static Vector3 operator *(Cell a, float f) {
        return new Vector3(a.c * f, a.r * f);
    }
}

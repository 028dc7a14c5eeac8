/*
 * Joins block edges with equal normals into a doubly linked chain: AddNeighbor links two edges
 * whose cells are adjacent and sets prev and next on both, so next points toward the higher row or
 * column.
 */
using UnityEngine;

public class BlockEdge {
    public Cell cell;
    public Cell normal; // normalized
    public BlockEdge prev;
    public BlockEdge next;

    public BlockEdge(Cell c, Cell n) {
        cell = c;
        normal = n;
    }

    /**
      * Add variables prev and next
      */
    public bool AddNeighbor(BlockEdge b) {
        if (normal == b.normal) {
            // The same cell, a diagonal or a gap over one returns false and changes no links.
            if (cell.c == b.cell.c && Mathf.Abs(cell.r - b.cell.r) == 1) {
                if (cell.r < b.cell.r) {
                    next = b;
                    b.prev = this;
                } else {
                    prev = b;
                    b.next = this;
                }
                return true;
            } else if (cell.r == b.cell.r && Mathf.Abs(cell.c - b.cell.c) == 1) {
                if (cell.c < b.cell.c) {
                    next = b;
                    b.prev = this;
                } else {
                    prev = b;
                    b.next = this;
                }
                return true;
            }
        }
        return false;
    }
}

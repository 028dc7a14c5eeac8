using UnityEngine;

/**
 * An edge of a block.
 */
public class Edge {
    public Box box;
    public Vector2 normal;
    public Axis axis;
    public uint collLock;

    public Edge(Box aBox, Direction aDir) {
        box = aBox;
        switch (aDir)
        {
        case Direction.Left:
            normal = new Vector2(-1, 0);
            axis = Axis.X;
            collLock = CollLock.PositiveAll;
            break;
        case Direction.Right:
            normal = new Vector2(1, 0);
            axis = Axis.X;
            collLock = CollLock.NegativeAll;
            break;
        case Direction.Down:
            normal = new Vector2(0, -1);
            axis = Axis.Y;
            collLock = CollLock.PositiveAll;
            break;
        case Direction.Up:
            normal = new Vector2(0, 1);
            axis = Axis.Y;
            collLock = CollLock.NegativeAll;
            break;
        }
    }

    public Edge(Edge edge, Vector2 translate) {
        box = edge.box;
        box.x += translate.x;
        box.y += translate.y;
        axis = edge.axis;
        collLock = edge.collLock;
        normal = edge.normal;
    }

    /**
     * Translate by (x, y).
     */
    public void Translate(Vector2 translate) {
        box.x += translate.x;
        box.y += translate.y;
    }

    /**
     * Whether this edge and a facing edge (opposite normal) overlap. overlap is the move along
     * the axis that takes this edge's outer side back to the other's outer side.
     */
    public bool Intersects(Edge other, out Vector2 overlap) {
        overlap = Vector2.zero;
        if (normal != -other.normal || !box.Intersects(other.box)) {
            return false;
        }
        float depth = axis == Axis.X
            ? (normal.x > 0 ? box.r - other.box.l : other.box.r - box.l)
            : (normal.y > 0 ? box.t - other.box.b : other.box.t - box.b);
        overlap = -normal * depth;
        return true;
    }

    public override string ToString() {
        return "[Edge: " + axis + " " + collLock + "]";
    }
}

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
            collLock = 44696234u;
            break;
        case Direction.Right:
            normal = new Vector2(1, 0);
            axis = Axis.X;
            collLock = 22348117u;
            break;
        case Direction.Down:
            normal = new Vector2(0, -1);
            axis = Axis.Y;
            collLock = 44696234u;
            break;
        case Direction.Up:
            normal = new Vector2(0, 1);
            axis = Axis.Y;
            collLock = 22348117u;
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

    public override string ToString() {
        return "[Edge: " + axis + " " + collLock + "]";
    }
}

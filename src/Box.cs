using UnityEngine;

/**
 * Axis-aligned rectangle. l <= r and b <= t.
 */
public struct Box {
    public float x;  // left (x <= r)
    public float y;  // bottom (b <= t)
    public float w;  // width (left to right, no negative)
    public float h;  // height (bottom to top, no negative)

    public Box(Box box) {
        x = box.x;
        y = box.y;
        w = box.w;
        h = box.h;
    }

    public Box(float xv, float yv, float wv, float hv) {
        x = xv;
        y = yv;
        w = wv;
        h = hv;
    }

    /**
     * Whether this Box intersects the other, with both boxes grown by pad
     */
    public bool Intersects(Box box, float pad) {
        return x <= box.r + pad && box.x <= r + pad && y <= box.t + pad && box.y <= t + pad;
    }

    /**
     * Whether this Box intersects the other
     */
    public bool Intersects(Box box) {
        return x <= box.r && box.x <= r && y <= box.t && box.y <= t;
    }

    /**
     * The region inside both boxes, or a negative box if there is no intersection
     */
    public Box IntersectionBox(Box box, float pad) {
    // make inside box with negative width and negative height if outside
        Box inBox = new Box(0, 0, -1, -1);
        if (Intersects(box, pad)) {
            inBox.x = Mathf.Max(l, box.l);
            inBox.y = Mathf.Max(b, box.b);
            inBox.r = Mathf.Min(r, box.r);
            inBox.t = Mathf.Min(t, box.t);
            inBox.w = Mathf.Max(inBox.w, 0);
            inBox.h = Mathf.Max(inBox.h, 0);
        }
        return inBox;
    }

    /**
     * The region inside both boxes, or a negative box if there is no intersection
     */
    public Box IntersectionBox(Box box) {
        // make inside box with negative width and negative height if outside
        Box inBox = new Box(0, 0, -1, -1);
        if (Intersects(box)) {
            inBox.x = Mathf.Max(l, box.l);
            inBox.y = Mathf.Max(b, box.b);
            inBox.r = Mathf.Min(r, box.r);
            inBox.t = Mathf.Min(t, box.t);
            inBox.w = Mathf.Max(inBox.w, 0);
            inBox.h = Mathf.Max(inBox.h, 0);
        }
        return inBox;
    }

    /**
     * The smallest box, axis aligned, containing both boxes
     */
    public Box JoinBox(Box box) {
        Box outBox = new Box(Mathf.Min(l, box.l), Mathf.Min(b, box.b), 0, 0);
        outBox.r = Mathf.Max(r, box.r);
        outBox.t = Mathf.Max(t, box.t);
        return outBox;
    }

    public Box TranslatedBox(Vector2 translate) {
        return new Box(x + translate.x, y + translate.y, w, h);
    }

    public override string ToString() {
        return string.Format("[Box: ({0}, {1}, {2}, {3})]", x, y, w, h);
    }

    /** left */
    public float l { get { return x; } set { w += x - value; x = value; } }
    /** bottom */
    public float b { get { return y; } set { h += y - value; y = value; } }
    /** right */
    public float r { get { return x + w; } set { w = value - x; } }
    /** top */
    public float t { get { return y + h; } set { h = value - y; } }
    /** area */
    public float area { get { return w * h; } }

    public float GetAxisSize(Axis axis) {
        return axis == Axis.X ? w : h;
    }
}

/**
  * Axis-aligned bounding box from a min and a max point
  */
public struct BoundBox
{
    public Vector2 min;
    public Vector2 max;

    public BoundBox(Vector2 aMin, Vector2 aMax) {
        min = aMin;
        max = aMax;
    }

    public bool Contains(Vector2 p) {
        return p.x >= min.x && p.y >= min.y && p.x <= max.x && p.y <= max.y;
    }
}

/**
 * A circle centered at "center" with radius r. Immutable.
 */
public struct Circle {
    public Vector2 center;
    public float radius;

    public Circle(Vector2 aCenter, float aRadius) {
        center = aCenter;
        radius = aRadius;
    }

    public Circle TranslatedCircle(Vector2 translate) {
        return new Circle(center + translate, radius);
    }
};

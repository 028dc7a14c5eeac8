using UnityEngine;

/**
 * A block's corner: a circle and its axis-aligned quarter box.
 */
public class Corner
{
    public Circle circle;
    public CornerId cornerId;
    public Box box;

    /**
     * Corner with CornerId aCorner. All properties are fixed.
     */
    public Corner(Vector2 aCenter, float aRadius, CornerId cId) {
        circle = new Circle(aCenter, aRadius);
        cornerId = cId;
        box = new Box(aCenter.x - aRadius, aCenter.y - aRadius, aRadius, aRadius);
        switch (cId)
        {
        case CornerId.LT:
        case CornerId.InLT:
            box.y += aRadius;  // top on center
            break;
        case CornerId.RB:
        case CornerId.InRB:
            box.x += aRadius;  // right on center
            break;
        case CornerId.RT:
        case CornerId.InRT:
            box.x += aRadius;  // right
            box.y += aRadius;  // top on center
            break;
        default: // LB
            break;
        }
    }

    /**
     * Copy of corner, translated.
     */
    public Corner(Corner corner, Vector2 translate) {
        circle = corner.circle;
        box = corner.box;
        cornerId = corner.cornerId;
        Translate(translate);
    }

    public void Translate(Vector2 translate) {
        circle.center += translate;
        box.x += translate.x;
        box.y += translate.y;
    }

    /**
     * Test whether this corner intersects the other corner.
     * Whether they just touch is not important.
     */
    public bool Intersects(Corner corner, out Vector2 overlap) {
        if ((int)cornerId % 2 == (int)corner.cornerId % 2 && box.Intersects(corner.box)) {
            Vector2 diff = circle.center - corner.circle.center;
            float radius = circle.radius + corner.circle.radius;
            float r2 = radius * radius;
            float d2 = diff.sqrMagnitude;
            if (d2 == 0)
            {
                overlap = Vector2.zero;
                return true;
            }
            else if (d2 < r2)
            {
                float distance = diff.magnitude;
                float delta = radius - distance;
                overlap = diff * (delta / distance);
                return true;
            }
        }
        overlap = Vector2.zero;
        return false;
    }
}

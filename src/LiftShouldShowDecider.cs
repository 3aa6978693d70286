/*
 * Shows a lift label only within 800 units of the camera and when the lift's on-screen span is
 * wide enough.
 */
using UnityEngine;

public class LiftShouldShowDecider : ShouldShowDecider
{
    const float maxDistance = 800f;

    Lift lift;
    float labelWidth;

    public LiftShouldShowDecider(Lift lift, float labelWidth)
    {
        this.lift = lift;
        this.labelWidth = labelWidth;
    }

    public bool ShouldShow()
    {
        if (Vector3.Distance(Camera.main.transform.position, lift.middle) > maxDistance)
        {
            return false;
        }

        // Needs at least one point; the screen points are compared as Vector2, so depth is
        // ignored.
        float l = Vector2.Distance(Camera.main.WorldToScreenPoint(lift.points[0]), Camera.main.WorldToScreenPoint(lift.points[lift.points.Count - 1]));
        // With the ends 300 px apart on screen this gives 210, so a label narrower than 210 shows.
        return (l * 0.7f) > labelWidth;
    }
}

/*
 * Decides on each check whether a piste label shows: it is hidden by its decider, when behind the
 * camera, when outside the view frustum, or when terrain lies between camera and label.
 */
using UnityEngine;
using UnityEngine.UI;

public class PisteLabel : VisibilityChecker {

    public override void DoVisibilityCheck() {
        if (shouldShowDecider != null && !shouldShowDecider.ShouldShow()) {
            SetVisible(false, false);
            return;
        }
        if (isBehindCamera(myBounds.center)) {
            SetVisible(false, true);
            return;
        }

        Plane[] cameraFrustumPlanes = GeometryUtility.CalculateFrustumPlanes(Camera.main);

        if (GeometryUtility.TestPlanesAABB(cameraFrustumPlanes, myBounds)) {
            Vector3 worldPosition = myBounds.center;
            Vector3 direction = (worldPosition - Camera.main.transform.position).normalized;
            RaycastHit hit;
            // A ray from the camera toward the label is tested against the height layer; if the
            // hit is nearer than the label, terrain covers it. A miss counts as off-screen.
            if (Physics.Raycast(Camera.main.transform.position, direction, out hit, 10000, heightLayerMask)) {
                float distanceToSkin = Vector3.Distance(Camera.main.transform.position, hit.point);
                float distanceToPoint = Vector3.Distance(Camera.main.transform.position, myBounds.center);
                if (distanceToSkin < distanceToPoint) {
                    SetVisible(false, false);
                } else {
                    SetVisible(true, false);
                }
            } else {
                SetVisible(false, true);
            }
        } else {
            SetVisible(false, true);
        }
    }
}

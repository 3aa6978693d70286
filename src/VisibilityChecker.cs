/*
 * Decides on a timer whether a world-anchored UI marker should appear, and fades or switches its
 * child Graphics to match. Awake gathers the Graphics, looks up the LayerWithHeight mask and
 * starts a loop that runs DoVisibilityCheck roughly every 0.4 s, but only while shouldCheck is
 * true; each check clears that flag, so callers set it again to ask for a recheck. SetLocation
 * supplies the bounds that every test uses; until it is called they sit at the world origin.
 * Subclasses supply canvas rectangles for Overlaps and may override the check and SetVisible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VisibilityChecker : MonoBehaviour
{
    /// <summary>
    /// While true, the timed loop skips its check.
    /// </summary>
    public bool hiddenByMouseDown;
    public string name;
    /// <summary>
    /// One-shot request flag: the loop checks only while it is true and clears it afterwards, so
    /// setting it re-evaluates the marker within about checkInterval seconds.
    /// </summary>
    public bool shouldCheck = true;
    /// <summary>
    /// Stays at MaxValue until CalculateDistanceToCamera runs, so a marker that was never measured
    /// compares as the farthest.
    /// </summary>
    public float distanceToCamera = float.MaxValue;
    /// <summary>
    /// Above 1, Overlaps also compares the rectangles returned by GetAdditionalCanvasRect.
    /// </summary>
    public int numberOfLabels = 1;
    /// <summary>
    /// Handle of the running check loop, kept so Show and OnDestroy can stop it.
    /// </summary>
    Coroutine coroutine;

    /// <summary>
    /// A 1×1×1 box set by SetLocation; its center is the point that all visibility tests and
    /// distances use.
    /// </summary>
    protected Bounds myBounds;
    /// <summary>
    /// Captured once in Setup; GetComponentsInChildren includes a Graphic on this object itself
    /// and, with its default overload, skips children inactive at that moment, so those are never
    /// faded or switched.
    /// </summary>
    protected Graphic[] childGraphics;
    /// <summary>
    /// Target tints for CrossFadeColor: transparent white fades a graphic out, and opaque white
    /// restores it.
    /// </summary>
    private Color transparentColor = new Color(1, 1, 1, 0);
    private Color standardColor = new Color(1, 1, 1, 1);
    protected static Camera mainCamera;
    
    /// <summary>
    /// Optional veto; null means no veto.
    /// </summary>
    protected ShouldShowDecider shouldShowDecider;

    /// <summary>
    /// Duration in seconds of each CrossFadeColor fade.
    /// </summary>
    protected float fadeTime = 0.3f;
    /// <summary>
    /// The only layer the occlusion raycast can hit; if no LayerWithHeight layer exists, GetMask
    /// returns 0, the ray hits nothing, and every marker inside the frustum is hidden.
    /// </summary>
    protected int heightLayerMask;
    /// <summary>
    /// Set by ForceHidden; while true the loop skips checks and DoVisibilityCheck hides the marker.
    /// </summary>
    protected bool forceHidden;
    /// <summary>
    /// Last shouldShow value passed to SetVisible.
    /// </summary>
    public bool isVisible;

    /// <summary>
    /// Seconds the loop waits between iterations.
    /// </summary>
    private float checkInterval = 0.4f;

    /// <summary>
    /// Runs once on creation and passes true, so the timed loop starts immediately.
    /// </summary>
    protected void Awake()
    {
        Setup(true);
    }

    /// <summary>
    /// Without autoCheck, only the Graphics and mask are prepared, and checks must then be driven
    /// by Show or direct DoVisibilityCheck calls.
    /// </summary>
    protected void Setup(bool autoCheck = false)
    {
        childGraphics = GetComponentsInChildren<Graphic>();

        heightLayerMask = LayerMask.GetMask("LayerWithHeight");
        if(autoCheck)
        {
            coroutine = StartCoroutine(CheckIfVisible(checkInterval));
        }
    }

    /// <summary>
    /// Stops the check loop when this object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }
    }
    /// <summary>
    /// The SetLocation point raised by 1 on y, because that is where the bounds are centred.
    /// </summary>
    public Vector3 location
    {
        get
        {
            return myBounds.center;
        }
    }

    /// <summary>
    /// Reads Camera.main on each call; with no camera tagged MainCamera it is null and this throws.
    /// </summary>
    public void CalculateDistanceToCamera()
    {
        distanceToCamera = Vector3.Distance(location, Camera.main.transform.position);
    }

    /// <summary>
    /// Covers every pairing of rectangles that exists and returns at the first overlap. Example:
    /// this marker has two labels and the other has one, so primary against primary is tested, then
    /// this additional rectangle against the other primary. With two labels on both, all four pairs
    /// are tested.
    /// </summary>
    public bool Overlaps(VisibilityChecker checker)
    {
        Rect otherRect = checker.GetCanvasRect();
        Rect thisRect = GetCanvasRect();

        if (thisRect.Overlaps(otherRect))
        {
            return true;
        }
        if (checker.numberOfLabels > 1)
        {
            Rect otherAdditionalRect = checker.GetAdditionalCanvasRect();
            if (thisRect.Overlaps(otherAdditionalRect))
            {
                return true;
            }
            if (numberOfLabels > 1)
            {
                Rect thisAdditionalRect = GetAdditionalCanvasRect();
                if (thisAdditionalRect.Overlaps(otherRect))
                {
                    return true;
                }
                if (thisAdditionalRect.Overlaps(otherAdditionalRect))
                {
                    return true;
                }

            }
        }
        else if (numberOfLabels > 1)
        {
            if (GetAdditionalCanvasRect().Overlaps(otherRect))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The random start delay of 0 to 0.3 s staggers instances, so markers created together don't
    /// check in the same frame. After that the loop never ends on its own and wakes every waitTime
    /// seconds.
    /// </summary>
    IEnumerator CheckIfVisible(float waitTime)
    {
        yield return new WaitForSeconds(Random.value * 0.3f);
        while (true)
        {
            
            if (Camera.main != null && shouldCheck && !forceHidden && !hiddenByMouseDown)
            {
                DoVisibilityCheck();
                // With shouldCheck left false, the loop keeps waking but does nothing, so camera
                // movement alone does not refresh visibility.
                shouldCheck = false;
            }
            
            yield return new WaitForSeconds(waitTime);
        }
    }

    /// <summary>
    /// Order matters: forced hiding and the decider veto come first, then the viewport and frustum tests, and only
    /// then the raycast against the LayerWithHeight layer.
    /// </summary>
    public virtual void DoVisibilityCheck()
    {
        // Flag or veto hiding passes alreadyOffScreen false, so the marker fades out rather than
        // vanishing.
        if(forceHidden || (shouldShowDecider != null && !shouldShowDecider.ShouldShow()))
        {
            SetVisible(false, false);
            return;
        }

        // Off the viewport or behind the camera: children are deactivated at once with no fade.
        if (isBehindCamera(myBounds.center))
        {
            SetVisible(false, true);
            return;
        }
        // The center has already passed the viewport test, so this mainly adds the near and far
        // clip planes; for example, a marker well past the far clip distance fails here.
        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(Camera.main);

        if (GeometryUtility.TestPlanesAABB(planes, myBounds))
        {
            Vector3 directionFromCamera = (myBounds.center - Camera.main.transform.position).normalized;

            RaycastHit hit;
            // The ray runs from the camera through the marker center, is capped at 10000 units,
            // and hits only the height layer.
            if (Physics.Raycast(Camera.main.transform.position, directionFromCamera, out hit, 10000f, heightLayerMask))
            {
                float distanceToHit = Vector3.Distance(Camera.main.transform.position, hit.point);
                float distanceToMarker = Vector3.Distance(Camera.main.transform.position, myBounds.center);

                // Example: the marker is 50 units away. A terrain hit at 30 lies in front of it
                // and hides it with a fade, while a hit at 52, on ground behind it, shows it.
                if (distanceToHit < distanceToMarker)
                {
                    SetVisible(false, false);
                }
                else
                {
                    SetVisible(true, false);
                }
            }
            else
            {
                // No height collider lies along the ray within range, so the marker is deactivated
                // without a fade.
                SetVisible(false, true);
            }
        }
        else
        {
            // Outside the frustum planes: deactivated without a fade.
            SetVisible(false, true);
        }
    }

    /// <summary>
    /// True when the point is behind the camera (z &lt; 0) or outside the 0–1 viewport square; for
    /// example, x = 1.2 is right of the screen and also counts.
    /// </summary>
    protected bool isBehindCamera(Vector3 position)
    {
        Vector3 viewportPoint = Camera.main.WorldToViewportPoint(position);
        return viewportPoint.z < 0 || viewportPoint.x < 0f || viewportPoint.x > 1 || viewportPoint.y < 0 || viewportPoint.y > 1;
    }
    /// <summary>
    /// Restarts the loop, including its random delay, and fades the marker in at once. forceHidden
    /// is left as it is, so a force-hidden marker shown this way gets no further checks.
    /// </summary>
    public void Show()
    {
        if(coroutine != null)
        {
            StopCoroutine(coroutine);
        }
        coroutine = StartCoroutine(CheckIfVisible(checkInterval));
        SetVisible(true, false);
    }

    /// <summary>
    /// Replaces the bounds with a 1-unit cube; no check is triggered.
    /// </summary>
    public void SetLocation(Vector3 location)
    {
        // For a point on the terrain, the raise keeps the center above the surface, so the camera
        // ray passes it first and hits ground behind it, and the check shows the marker.
        location.y += 1f;
        myBounds = new Bounds(location, new Vector3(1, 1, 1));
    }

    /// <summary>
    /// Pass null to remove the veto.
    /// </summary>
    public void SetShouldShowDecider(ShouldShowDecider shouldShowDecider)
    {
        this.shouldShowDecider = shouldShowDecider;
    }

    /// <summary>
    /// The base returns a zero-size Rect at the origin, which Rect.Overlaps reports as not
    /// overlapping, so without an override Overlaps is false.
    /// </summary>
    public virtual Rect GetCanvasRect()
    {
        return new Rect();
    }

    /// <summary>
    /// Second label's rectangle, used only when numberOfLabels is above 1.
    /// </summary>
    public virtual Rect GetAdditionalCanvasRect()
    {
        return new Rect();
    }

    /// <summary>
    /// Fades out but leaves the children active and forceHidden unchanged, so a later check can
    /// show the marker again.
    /// </summary>
    public void Hide()
    {
        SetVisible(false, false);
    }

    /// <summary>
    /// Cases: showing reactivates the children and fades them to opaque; hiding with
    /// alreadyOffScreen deactivates them with no fade; hiding without it leaves them active and
    /// fades them to transparent.
    /// </summary>
    protected virtual void SetVisible(bool shouldShow, bool alreadyOffScreen)
    {
        isVisible = shouldShow;

        if (shouldShow)
        {
            ShowChildren(false);
        }

        if (alreadyOffScreen && !shouldShow)
        {
            ShowChildren(false);
        }
        else if (shouldShow)
        {
            ShowChildren(true);
        }

        // Fades ignore time scale and animate alpha, so they still run while the game is paused.
        if (!alreadyOffScreen && childGraphics != null)
        {
            if (shouldShow)
            {
                foreach (Graphic child in childGraphics)
                {
                    child.CrossFadeColor(standardColor, fadeTime, true, true);
                }
            }
            else
            {
                foreach (Graphic child in childGraphics)
                {
                    child.CrossFadeColor(transparentColor, fadeTime, true, true);
                }
            }
        }
    }

    /// <summary>
    /// If this object carries a Graphic itself, it is in the array, so hiding deactivates this
    /// object too, and Unity stops its coroutines when that happens.
    /// </summary>
    protected void ShowChildren(bool show)
    {
        foreach (Graphic child in childGraphics)
        {
            child.gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// Always fades out first, then stores the flag, so ForceHidden(false) also hides and only lets
    /// later checks run again.
    /// </summary>
    public void ForceHidden(bool force)
    {
        SetVisible(false, false);
        forceHidden = force;
    }
}

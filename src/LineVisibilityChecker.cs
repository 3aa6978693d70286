/*
 * Runs a repeating coroutine that switches VectorLines on or off depending on whether any of their
 * points lies inside the main camera's view, and appends lines to redraw to a list owned by the
 * caller. SetLinesNeedingRedraw must supply that list before SetLines, since SetLines starts the
 * loop that adds to it. The point test runs only on a pass after cameraDidMoveSinceLastUpdate was
 * set. Work is spread over time by pausing after each batch of additions.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Vectrosity;

public class LineVisibilityChecker : MonoBehaviour
{
    private Coroutine coroutine;
    private Bounds myBounds;
    private Camera mainCamera;
    private List<VectorLine> allLinesNeedingRedraw;

    /// <summary>
    /// Starts true so the first pass tests every line; each pass reads and clears it.
    /// </summary>
    public bool cameraDidMoveSinceLastUpdate = true;

    private int checkPerCall = 70;
    private float checkInterval = 0.02f;

    private List<VectorLine> allLines = new List<VectorLine>();

    void Start()
    {
        mainCamera = Camera.main;
    }

    void OnDestroy()
    {
        StopChecking();
    }

    void StartChecking()
    {
        coroutine = StartCoroutine(CheckIfVisible(checkInterval));
    }

    public void StopChecking()
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }
    }
    IEnumerator CheckIfVisible(float waitTime)
    {
        while (true)
        {
            int countSoFar = 0;

            // Copied and cleared before the loop, so a move reported during a pass is handled by
            // the next pass instead of being lost.
            bool redrawAllVisibleLines = cameraDidMoveSinceLastUpdate;
            cameraDidMoveSinceLastUpdate = false;
            foreach (VectorLine line in allLines)
            {
                bool isBehind = true;
                // The per-point test runs only after camera movement; otherwise each line keeps
                // its state.
                if (redrawAllVisibleLines)
                {
                    foreach (Vector3 position in line.points3)
                    {
                        if (!isBehindCamera(position))
                        {
                            isBehind = false;
                            break;
                        }
                    }
                }
                else
                {
                    // With this value no line changes state or gets queued, so a pass without
                    // camera movement only iterates.
                    isBehind = !line.active;
                }

                if (isBehind)
                {
                    if (line.active)
                    {
                        line.active = false;
                    }
                }
                else
                {
                    if(!line.active)
                    {
                        allLinesNeedingRedraw.Add(line);
                        countSoFar++;
                        line.active = true;
                    }
                    else if (redrawAllVisibleLines)
                    {
                        allLinesNeedingRedraw.Add(line);
                        countSoFar++;
                    }
                }
 
                // Only queued lines are counted, so the pause comes after the 71st addition, not
                // after 71 checks.
                if (countSoFar > checkPerCall)
                {
                    countSoFar = 0;
                    yield return new WaitForSeconds(waitTime);
                }
            }
            countSoFar = 0;
            yield return new WaitForSeconds(waitTime);
        }
    }

    bool isBehindCamera(Vector3 position)
    {
        Vector3 viewportPoint = mainCamera.WorldToViewportPoint(position);
        return viewportPoint.z < 0 || viewportPoint.x < 0 || viewportPoint.x > 1 || viewportPoint.y < 0 || viewportPoint.y > 1;
    }

    public void SetLines(List<VectorLine> lines)
    {
        allLines = lines;
        StartChecking();
    }

    public void SetLinesNeedingRedraw(List<VectorLine> needingRedraw)
    {
        allLinesNeedingRedraw = needingRedraw;
    }
}

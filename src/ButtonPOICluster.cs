/*
 * Treats a press as a click only when it is released within half a second of going down and less
 * than one unit from where it started, then calls FlyTo on the nearest POICluster above it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class ButtonPOICluster : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    Vector2 pos;
    float timeDown;

    public void OnPointerDown(PointerEventData data)
    {
        pos = data.pressPosition;
        timeDown = Time.unscaledTime;
    }

    public void OnPointerUp(PointerEventData data)
    {
        float clickTime = Time.unscaledTime - timeDown;
        Debug.Log(clickTime);
        if (clickTime < 0.5f && Vector2.Distance(data.position, pos) < 1.0f)
        {
            GetComponentInParent<POICluster>().FlyTo();
        }
    }
}

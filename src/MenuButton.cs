/*
 * Toggles one map filter: a menu button bound to a slope rating, a POI type or a lift type that
 * shows or dims every matching map object. SetButtonType binds the key and applies the initial
 * state. Each press flips isActive through SetActive, which updates child 2, the matching objects,
 * and then asks the camera controller to recompute visibility.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuButton : MonoBehaviour, IPointerDownHandler
{
    public enum Type { Lift, Slope, POI };

    public Type buttonType;
    public int rating;
    public string type;
    public bool isActive;

    public Image imgBlank, imgPoi, imgCheckmark;

    /// <summary>
    /// Calling this applies the state at once, so with the default active = true the matching
    /// objects are shown and a view refresh runs.
    /// </summary>
    public void SetButtonType(Type buttonType, int rating, bool active = true)
    {
        this.buttonType = buttonType;
        this.rating = rating;
        SetActive(active);
    }
    public void SetButtonType(Type buttonType, string type, bool active = true)
    {
        this.buttonType = buttonType;
        this.type = type;
        SetActive(active);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Debug.Log(buttonType.ToString() + " " + rating + " " + type + " " + isActive.ToString());
        SetActive(!isActive);
    }

    public void SetActive(bool active)
    {
        isActive = active;
        // Child 2 is shown only while the filter is on.
        transform.GetChild(2).gameObject.SetActive(isActive);
        if (buttonType == Type.Lift)
        {
            ShowLifts(isActive);
        }
        else if (buttonType == Type.Slope)
        {
            Color col = ShowSlopes(isActive);
            // The icon takes the same colour as the slope lines, so it fades to 0.2 alpha together
            // with them.
            transform.GetChild(1).GetComponent<Image>().color = col;
        }
        else if (buttonType == Type.POI)
        {
            ShowPOIs(isActive);
        }

        MyCameraController.Instance.UpdateView();
    }

    public void ShowLifts(bool show)
    {
        // Hidden lifts keep their lines, drawn black at 0.1 alpha, and their markers are
        // force-hidden. Lifts are matched on the string type field, not on rating.
        Color col = Color.black;
        if (!show)
        {
            col = new Color(0, 0, 0, 0.1f);
        }
        foreach (Lift l in Lift.all)
        {
            if (l.liftType == type)
            {
                l.line.SetColor(col);
                l.marker.ForceHidden(!show);
            }
        }
    }

    public void ShowPOIs(bool show)
    {
        foreach (POIRo p in POIRo.all)
        {
            if (p.type == type)
            {
                p.marker.ForceHidden(!show);
            }
        }
    }

    Color ShowSlopes(bool show)
    {
        Color col = CreateTerrain.Instance.GetColourForRating(rating);
        if (!show)
        {
            // Example: a rating colour with alpha 1 keeps its RGB and drops to alpha 0.2 while
            // hidden.
            col = new Color(col.r, col.g, col.b, 0.2f);
        }
        foreach (Slope s in Slope.all)
        {
            if (s.rating == rating)
            {
                foreach (Vectrosity.VectorLine line in s.lines)
                {
                    line.SetColor(col);
                }

                foreach (VisibilityChecker marker in s.markers)
                {
                    marker.ForceHidden(!show);
                }
            }
        }
        return col;
    }
}

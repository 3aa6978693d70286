/*
 * Draws a peak label with a name line and an altitude line, each over a backing image, plus a
 * pointer, as a VisibilityChecker that the base class shows or hides. SetText caches the child
 * parts, so it must run before any visibility pass, because SetVisible and ResizeText use those
 * references. While the label is shown, each check rescales the fonts and offsets by camera
 * distance and resizes the backings to fit the text. GetCanvasRect and GetAdditionalCanvasRect
 * report the two backings as screen rects.
 */
using UnityEngine;
using UnityEngine.UI;

public class MountainLabel : VisibilityChecker
{
    Text[] childLabels;
    Image imgBackingMaskName, imgBackingMaskAltitude;
    RectTransform rtPointer;
    float scale = 0.3f;
    CanvasGroup cg;

    public Vector3 locationOnMap;

    public float alpha;

    public override Rect GetCanvasRect()
    {
        // The centre position minus half of the world-scaled size gives the lower-left corner that
        // Rect expects.
        Vector2 rectSize = Vector2.Scale(imgBackingMaskName.rectTransform.rect.size, imgBackingMaskName.rectTransform.lossyScale);
        return new Rect((Vector2)imgBackingMaskName.rectTransform.position - (rectSize * 0.5f), rectSize);
    }

    public override Rect GetAdditionalCanvasRect()
    {
        Vector2 rectSize = Vector2.Scale(imgBackingMaskAltitude.rectTransform.rect.size, imgBackingMaskAltitude.rectTransform.lossyScale);
        return new Rect((Vector2)imgBackingMaskAltitude.rectTransform.position - (rectSize * 0.5f), rectSize);
    }

    private void Awake()
    {
        Setup(false);
        cg = GetComponent<CanvasGroup>();
    }

    public void SetText(string name, string altitude)
    {
        numberOfLabels = 2;
        // This relies on hierarchy order: the first Text is the name and the second is the
        // altitude.
        childLabels = transform.GetComponentsInChildren<Text>();
        childLabels[0].text = name;
        imgBackingMaskName = transform.Find("BackingMaskName").GetComponent<Image>();
        imgBackingMaskAltitude = transform.Find("BackingMaskAltitude").GetComponent<Image>();
        childLabels[1].text = altitude + " m";
        rtPointer = transform.Find("Pointer").GetComponent<RectTransform>();
        UpdateMasks();
        this.name = name;
    }

    private void UpdateLabel()
    {

    }

    /// <summary>
    /// This hides the base method rather than overriding it, so locationOnMap is stored only when
    /// the call goes through a MountainLabel reference.
    /// </summary>
    public new void SetLocation(Vector3 location)
    {
        base.SetLocation(location);
        locationOnMap = location;
    }

    public override void DoVisibilityCheck()
    {
        base.DoVisibilityCheck();
        // The label is resized only while it is actually displayed, not while hidden by a
        // mouse-down or by a forced hide.
        if (isVisible && !hiddenByMouseDown && !forceHidden)
        {
            ResizeText();
        }
    }

    protected override void SetVisible(bool shouldShow, bool alreadyOffScreen)
    {
        isVisible = shouldShow;
        if (isVisible)
        {
            ResizeText();
        }
        childLabels[0].gameObject.SetActive(shouldShow);
        childLabels[1].gameObject.SetActive(shouldShow);
        imgBackingMaskName.gameObject.SetActive(shouldShow);
        imgBackingMaskAltitude.gameObject.SetActive(shouldShow);
        rtPointer.gameObject.SetActive(shouldShow);
    }

    void ResizeText()
    {
        // Example: at 300 units amount is 0.5, alpha 0.5 and scale 0.75, giving fonts 9 and 5.
        // From 340 units on, amount caps at 0.6, giving fonts 7 and 4. Below 240 units, alpha caps
        // at 0.65, giving fonts 11 and 6. Below 100 units amount is negative and scale exceeds 1.
        float amount = Mathf.Min(0.6f, (distanceToCamera - 100) / 400);
        alpha = 1 - amount;
        alpha = Mathf.Min(0.65f, alpha);

        float scale = 1 - amount * 0.5f;

        childLabels[0].fontSize = (int)(18 * alpha);
        childLabels[1].fontSize = (int)(10 * alpha);

        UpdateMasks();

        childLabels[0].rectTransform.anchoredPosition = new Vector2(0, 26.7f * scale);
        imgBackingMaskName.rectTransform.anchoredPosition = new Vector2(0, 26.7f * scale);
    }

    void UpdateMasks()
    {
        // The backings follow the text: 10 units of extra width for the name, 5 for the altitude,
        // and 3 of extra height for both.
        imgBackingMaskName.rectTransform.sizeDelta = new Vector2(10 + childLabels[0].preferredWidth, childLabels[0].preferredHeight + 3);
        imgBackingMaskAltitude.rectTransform.sizeDelta = new Vector2(5 + childLabels[1].preferredWidth, childLabels[1].preferredHeight + 3);
    }
}

/*
 * Shows a place name and an optional subname as UI text on backing images whose size and
 * transparency follow the camera distance. SetLabel or SetArea pick the text and position. SetText
 * decides which of the two texts are shown, then makes the label visible and sizes it. Each
 * visibility check hides a label beyond distance 500 and resizes it otherwise.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CityLabel : VisibilityChecker 
{
    public Text txtName;
    public Text txtSubName;
    public Image imgBackingMaskName;
    public Image imgBackingMaskSubName;
    public Label label;
    public float alpha;
    public string subName;
    public RenderStrategy renderStrategy;
    bool displayTxtName;
    bool displayTxtSubName;
    float scale = 0.2f;
    [NonSerialized] float fontSize = 15;


    void Awake()
    {
        Setup();
    }


    /// <summary>
    /// The rectangle is centred on the name backing image and sized by its rect times its lossy
    /// scale, so the subname backing is not part of it.
    /// </summary>
    public override UnityEngine.Rect GetCanvasRect() {
        UnityEngine.Vector2 size = Vector2.Scale(imgBackingMaskName.rectTransform.rect.size, imgBackingMaskName.rectTransform.lossyScale);
        return new UnityEngine.Rect(imgBackingMaskName.rectTransform.position - ((Vector3)size * 0.5f), size);
    }
    
    public void SetLabel(Label label) {
        this.label = label;
        SetText(label.name);
        SetLocation(label.position);
    }
    public void SetArea(SettlementArea area) {
        label = area.labels[0];
        renderStrategy = area.renderStrategy;

        if (renderStrategy == RenderStrategy.NameOnly) {
            numberOfLabels = 2;
        }
        SetText(area.name, area.subName);
        SetLocation(label.position);
    }
    new public void SetText(string name, string subName = "") {
        alpha = 1;
        displayTxtName = renderStrategy != RenderStrategy.SubNameOnly && !string.IsNullOrEmpty(name);
        this.name = name;
        if (displayTxtName) {
            txtName.text = name;
        } else {
            txtName.gameObject.SetActive(false);
            imgBackingMaskName.gameObject.SetActive(false);
        }
        // displayTxtSubName is only ever set to true here, so an empty subname or a NameOnly
        // strategy keeps whatever value it had before.
        if (!string.IsNullOrEmpty(subName) && renderStrategy != RenderStrategy.NameOnly) {
            displayTxtSubName = true;
            txtSubName.text = subName;
            this.subName = subName;
            txtSubName.gameObject.SetActive(true);
            imgBackingMaskSubName.gameObject.SetActive(true);
        }
        // SetVisible resizes with the old distance, so ResizeText runs again after the distance is
        // recalculated.
        SetVisible(true);
        CalculateDistanceToCamera();
        ResizeText();
    }
    void ResizeText() {
        //Maximum alpha of 50% at maximum zoom out
        float factor = Math.Min(0.5f, (distanceToCamera - 100) / 450f);
        if (factor < 0) {
            factor = 0;
        }
        // Alpha stays at 0.8 up to distance 190 and reaches 0.5 at 325. For example, distance 235
        // gives factor 0.3 and alpha 0.7.
        alpha = Math.Min(0.8f, 1 - factor);


        if (displayTxtName) {
            
            // Alpha also shrinks the font: at alpha 0.5 the base size of 15 becomes 7 after
            // truncation.
            txtName.fontSize = (int)(fontSize * alpha);

            // The backing is 10 units wider and taller than the text, so it frames the text.
            float x = 10 + txtName.preferredWidth;
            float y = txtName.preferredHeight + 10;
            Vector2 size = new Vector2(x, y);
            
            imgBackingMaskName.rectTransform.sizeDelta = size;
            imgBackingMaskName.color = new Color(1, 1, 1, alpha);
            txtName.color = new Color(txtName.color.r, txtName.color.g, txtName.color.b, alpha);
        }

        if (displayTxtSubName) {
            txtSubName.fontSize = (int)(fontSize * 0.75f  * alpha);

            float x = 10 + txtSubName.preferredWidth;
            float y = txtSubName.preferredHeight + 10;
            Vector2 size = new Vector2(x, y);
            imgBackingMaskSubName.rectTransform.sizeDelta = size;

            imgBackingMaskSubName.color = new Color(1, 1, 1, alpha);
            txtSubName.color = new Color(txtSubName.color.r, txtSubName.color.g, txtSubName.color.b, alpha);
            // The subname sits below the name, and the gap shrinks with alpha, for example 12.8
            // units at alpha 0.8.
            imgBackingMaskSubName.rectTransform.anchoredPosition = new Vector2(0, -16 * alpha);
            txtSubName.rectTransform.anchoredPosition = new Vector2(0, -16 * alpha);
        }
    }
    public override void DoVisibilityCheck()
    {
        base.DoVisibilityCheck();
        // A label that the base check made invisible, or that is hidden by a mouse press or forced
        // hidden, is left as it is.
        if(isVisible && !hiddenByMouseDown && !forceHidden) {
            if (distanceToCamera > 500) {
                SetVisible(false);
            } else {
                ResizeText();
            }
        }
        
    }
    protected override void SetVisible(bool shouldShow, bool alreadyOffScreen = false) {
        // Only the parts that SetText marked for display are toggled, so a suppressed name or
        // subname stays inactive when the label is shown.
        isVisible = shouldShow;
        if (isVisible) {
            ResizeText();
        }
        if (displayTxtSubName) {
            imgBackingMaskSubName.gameObject.SetActive(shouldShow);
            txtSubName.gameObject.SetActive(shouldShow);
        }
        if (displayTxtName) {
            imgBackingMaskName.gameObject.SetActive(shouldShow);
            txtName.gameObject.SetActive(shouldShow);
        }
        
    }
}

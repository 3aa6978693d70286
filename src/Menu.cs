/*
 * Builds the map filter menu from the loaded slope ratings and POI types, creating one prefab
 * button per entry, and slides the menu in or out. CreateMenuItems instantiates the buttons, lays
 * them out on a five-column grid and records each button's grid slot. ToggleMenu then animates
 * every recorded button between the top line and its slot. CreateMenuItems must run before the
 * first toggle, because the animation reads the arrays it fills.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Menu : MonoBehaviour
{
    public Sprite imgPiste;

    public static Menu Instance;
    public Dictionary<string, int> menuOptions = new Dictionary<string, int>();

    public GameObject preMenuItem;
    public RectTransform rtMenuParent;

    /// <summary>
    /// Parallel arrays: rtBtns[i] is a created button and indexBtns[i] is its grid slot, which
    /// MoveMenu passes back into ButtonPosition on each frame.
    /// </summary>
    private RectTransform[] rtBtns;
    private int[] indexBtns;
    private int numberOfButtonsInRow = 5;

    void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
    }

    /// <summary>
    /// Slots fill each row toward x 0, so slot 0 sits at x -400 and slot 4 at x 0, and each row is
    /// 100 units lower. amountY scales only y, so 0 puts every button on the top line and 1 puts it
    /// on its row. Example: slot 8 gives x -100*(4-3) = -100 and y (1+1)*-100 = -200.
    /// </summary>
    Vector2 ButtonPosition(int btnIndex, float amountY = 1)
    {
        float x = (-100) * (numberOfButtonsInRow - 1 - (btnIndex % numberOfButtonsInRow));
        float y = (Mathf.Floor(btnIndex / numberOfButtonsInRow) + 1) * (-100) * amountY;
        return new Vector2(x, y);
    }

    public void CreateMenuItems()
    {
        rtBtns = new RectTransform[(Slope.loadedRatings.Count + POIRo.loadedTypes.Count)];
        indexBtns = new int[rtBtns.Length];
        int btnCount = 0;

        // Slope buttons
        int posCount = 0;

        // A list shorter than a row starts at a later slot so it ends at the row's right edge: 3
        // ratings take slots 2, 3 and 4.
        if (Slope.loadedRatings.Count < numberOfButtonsInRow)
        {
            posCount = (numberOfButtonsInRow - Slope.loadedRatings.Count);
        }

        foreach (int slopeRating in Slope.loadedRatings)
        {
            RectTransform newItem = Instantiate(preMenuItem, rtMenuParent).GetComponent<RectTransform>();
            newItem.anchoredPosition = ButtonPosition(posCount);
            Transform imgCategory = newItem.GetChild(1);
            imgCategory.GetComponent<UnityEngine.UI.Image>().sprite = imgPiste;
            imgCategory.gameObject.SetActive(true);
            // SetButtonType also switches the filter on and asks the camera to refresh, so each
            // new button's category shows at once.
            newItem.GetComponent<MenuButton>().SetButtonType(MenuButton.Type.Slope, slopeRating);
            newItem.GetChild(0).gameObject.SetActive(false);
            rtBtns[btnCount] = newItem;
            indexBtns[btnCount] = posCount;
            btnCount++;
            posCount++;
        }

        // POI buttons
        posCount = (Mathf.FloorToInt(((posCount - 1) / numberOfButtonsInRow)) + 1) * numberOfButtonsInRow;

        // posCount has just been rounded up to the start of a new row. After slots 2 to 4 it is 5,
        // and ((5-1)/5+1)*5 stays 5; with 7 ratings it becomes 10. With no ratings it also lands
        // on 5, which leaves the first row empty. A short POI list is then right-aligned the same
        // way.
        if (POIRo.loadedTypes.Count < numberOfButtonsInRow)
        {
            posCount = posCount + (numberOfButtonsInRow - POIRo.loadedTypes.Count);
        }

        foreach (string poiType in POIRo.loadedTypes)
        {
            RectTransform newItem = Instantiate(preMenuItem, rtMenuParent).GetComponent<RectTransform>();
            newItem.anchoredPosition = ButtonPosition(posCount);

            newItem.GetComponent<MenuButton>().SetButtonType(MenuButton.Type.POI, poiType);
            Transform imgCategory = newItem.GetChild(1);
            imgCategory.GetComponent<UnityEngine.UI.Image>().sprite = CreateTerrain.Instance.markerManager.GetSpriteForPOIType(poiType);
            imgCategory.gameObject.SetActive(true);
            newItem.GetChild(0).gameObject.SetActive(false);

            imgCategory.localScale = Vector3.one * 0.7f;

            rtBtns[btnCount] = newItem;
            indexBtns[btnCount] = posCount;
            btnCount++;
            posCount++;
        }

        Debug.Log("Buttons: " + rtBtns.Length);
    }

    bool menuVisible = false;

    public void ToggleMenu()
    {
        menuVisible = !menuVisible;

        // Stopping the running slide keeps two coroutines from writing positions at once. A
        // reversal restarts from the new direction's starting pose.
        StopAllCoroutines();
        StartCoroutine(MoveMenu(menuVisible));
    }

    IEnumerator MoveMenu(bool down)
    {
        CanvasGroup cg = rtMenuParent.GetComponent<CanvasGroup>();

        float elapsedTime = 0;

        if (down)
        {
            // elapsedTime is clamped to 1, so the loop makes one last pass at exactly 1 and then
            // breaks, leaving the buttons on their slots with alpha 1. At 1.3 per second the slide
            // takes about 0.77 s.
            while (elapsedTime <= 1)
            {
                float t = Easing.Quadratic.InOut(elapsedTime);
                for (int i = 0; i < rtBtns.Length; i++)
                {
                    rtBtns[i].anchoredPosition = ButtonPosition(indexBtns[i], t);
                }

                cg.alpha = t;

                if (elapsedTime == 1)
                    break;

                elapsedTime += Time.deltaTime * 1.3f;
                if (elapsedTime > 1)
                    elapsedTime = 1;

                yield return null;
            }
        }
        else
        {
            while (elapsedTime <= 1)
            {
                float t = Easing.Sinusoidal.InOut(elapsedTime);
                for (int i = 0; i < rtBtns.Length; i++)
                {
                    rtBtns[i].anchoredPosition = ButtonPosition(indexBtns[i], 1 - t);
                }

                cg.alpha = 1 - t;

                if (elapsedTime == 1)
                    break;

                elapsedTime += Time.deltaTime * 1.3f;
                if (elapsedTime > 1)
                    elapsedTime = 1;

                yield return null;
            }
        }
    }
}

/*
 * Drives a friend info plate: a drawer image fills open while the name and last-seen texts fade
 * in, and the reverse happens on close. The Setup methods fill in the updater, name, last-seen
 * text and picture. A click first goes to the updater's passClicksToCluster, and only when that
 * returns false does the plate toggle itself, with drawerIn recording which way the next toggle
 * goes. Each move stops any running coroutine before starting its own.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FriendPlate : MonoBehaviour
{
    public Image drawerImage;
    public RawImage friendImage;
    public Text friendName;
    public Text friendLastSeen;

    RectTransform rectTransform;
    Image ringImage;
    Coroutine MoveCoroutine;
    Vector3 inPosition;
    Vector3 outPosition;
    Color outColor;
    Color inColor;
    FriendAndMeUpdater updater;
    string myName;

    const float duration = 0.1f;
    Color transparent = new Color(1, 1, 1, 0);
    Color filled = new Color(1, 1, 1, 1);
    /// <summary>
    /// Starts true to match Start, which opens with the drawer empty and both texts transparent.
    /// </summary>
    bool drawerIn = true;

    void Start()
    {
        drawerImage.fillAmount = 0;
        friendName.color = transparent;
        friendLastSeen.color = transparent;
    }

    public void SetupUpdater (FriendAndMeUpdater updater)
    {
        this.updater = updater;
    }

    public void SetupPlateName (string name)
    {
        myName = name;
        friendName.text = name;
    }

    public void SetupPlateLastSeen (string lastSeen)
    {
        friendLastSeen.text = lastSeen;
    }

    public void SetupPlateUserImage(Texture2D image)
    {
        Debug.Log("setup plate user image");
        friendImage.texture = image;
    }

    public void MoveDrawerOut()
    {
        stopAnimation();
        MoveCoroutine = StartCoroutine(MoveToOutPosition());
    }

    public void MoveDrawerIn()
    {
        stopAnimation();
        MoveCoroutine = StartCoroutine(MoveToInPosition());
    }

    public void iWasClicked()
    {
        if (updater.passClicksToCluster(myName) == false)
        {
            handleClick();
        }
    }

    public void handleClick()
    {
        if (drawerIn)
        {
            MoveDrawerOut();
        }
        else
        {
            MoveDrawerIn();
        }
        // Flipped immediately rather than when the animation ends, so a click during a move starts
        // the opposite move, whose fill restarts from its own end value.
        drawerIn = !drawerIn;

    }

    private IEnumerator MoveToInPosition()
    {
        float elapsedTime = 0f;

        while (elapsedTime < duration)
        {
            float t = elapsedTime / duration;
            // At 0.05 s of the 0.1 s duration, t is 0.5, so the fill and the text alpha are both
            // at half.
            drawerImage.fillAmount = Mathf.Lerp(1, 0, t);
            friendName.color = Color.Lerp(filled, transparent, t);
            friendLastSeen.color = Color.Lerp(filled, transparent, t);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        // The loop stops before t reaches 1, so the closed values are set explicitly.
        friendName.color = transparent;
        friendLastSeen.color = transparent;
        drawerImage.fillAmount = 0;
        stopAnimation();
    }

    private IEnumerator MoveToOutPosition()
    {
        float elapsedTime = 0f;

        while (elapsedTime < duration)
        {
            float t = elapsedTime / duration;
            drawerImage.fillAmount = Mathf.Lerp(0, 1, t);
            friendName.color = Color.Lerp(transparent, filled, t);
            friendLastSeen.color = Color.Lerp(transparent, filled, t);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        friendName.color = filled;
        friendLastSeen.color = filled;
        drawerImage.fillAmount = 1;
        stopAnimation();
    }
    void stopAnimation()
    {
        if (MoveCoroutine != null)
        {
            StopCoroutine(MoveCoroutine);
            MoveCoroutine = null;
        }
    }
}

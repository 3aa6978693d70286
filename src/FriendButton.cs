/*
 * Animates a UI button between two screen positions while fading a child ring image, and forwards
 * clicks to the updater by name. SetupButton supplies the positions, name and updater.
 * MoveButtonIn and MoveButtonOut each stop any running animation before starting their own
 * coroutine, so only one move runs at a time. Moving in fades the ring to transparent, and moving
 * out restores the colour it started with.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class FriendButton : MonoBehaviour
{
    RectTransform rectTransform;
    Image ringImage;
    Coroutine MoveCoroutine;
    Vector3 inPosition;
    Vector3 outPosition;
    Color outColor;
    Color inColor;
    FriendAndMeUpdater updater;
    string myName;

    /// <summary>
    /// Animation length in seconds; at 0.1 s elapsed, t is 0.25.
    /// </summary>
    const float duration = 0.4f;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        // Takes the third Image returned from this object and its children, so the hierarchy needs
        // at least three Images.
        ringImage = GetComponentsInChildren<Image>()[2];
        outColor = ringImage.color;
        inColor = new Color(outColor.r, outColor.g, outColor.b, 0);
    }
    public void SetupButton(FriendAndMeUpdater updater, string name, Vector3 inPos, Vector3 outPos)
    {
        this.inPosition = inPos;
        this.outPosition = outPos;
        myName = name;
        this.updater = updater;
    }

    public void MoveButtonOut()
    {
        stopAnimation();
        MoveCoroutine = StartCoroutine(MoveToOutPosition());
    }

    public void MoveButtonIn()
    {
        stopAnimation();
        MoveCoroutine = StartCoroutine(MoveToInPosition());
    }

    public void iWasClicked()
    {
        updater.zoomToFriend(myName);
    }

    private IEnumerator MoveToInPosition()
    {
        float elapsedTime = 0f;

        while (elapsedTime < duration)
        {
            float t = elapsedTime / duration;
            // Slerps from the current position each frame, so the button eases toward the target
            // instead of moving at constant speed, and the snap after the loop lands it exactly.
            rectTransform.position = Vector3.Slerp(rectTransform.position, inPosition, t);
            ringImage.color = Color.Lerp(outColor, inColor, t);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        rectTransform.position = inPosition;
        stopAnimation();
    }

    private IEnumerator MoveToOutPosition()
    {
        float elapsedTime = 0f;

        while (elapsedTime < duration)
        {
            float t = elapsedTime / duration;
            rectTransform.position = Vector3.Slerp(rectTransform.position, outPosition, t);
            ringImage.color = Color.Lerp(inColor, outColor, t);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        rectTransform.position = outPosition;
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

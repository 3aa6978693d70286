using UnityEngine;

public class BackButtonEnable : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {
        //No back button on the iPhone runtimeplatform
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // Deactivating the object also stops this script; nothing here turns it back on.
            this.gameObject.SetActive(false);
        }

    }
}

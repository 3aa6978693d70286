using UnityEngine;
using Vectrosity;

public class Test : MonoBehaviour {

    VectorLine line;

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
        // Each press of T triggers one call.
        if (Input.GetKeyDown(KeyCode.T)) {

            CreateTerrain.Instance.Test();
        }
        
    }
}

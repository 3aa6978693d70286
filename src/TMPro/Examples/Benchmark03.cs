/*
 * Spawns NumberOfNPC yellow "@" texts of size 96, all at the origin, using either TextMesh Pro or
 * Unity's legacy TextMesh as chosen by SpawnType.
 */
using UnityEngine;


namespace TMPro.Examples
{
    public class Benchmark03 : MonoBehaviour
    {
        public int SpawnType;
        public int NumberOfNPC = 12;

        public Font TheFont;

        void Awake()
        {
        }

        void Start()
        {
           
            for (int i = 0; i < NumberOfNPC; i++)
            {
                // SpawnType 0 picks TextMesh Pro; any other value picks TextMesh, which needs
                // TheFont to be assigned.
                if (SpawnType == 0)
                {
                    // Text Mesh Pro
                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0, 0, 0);

                    TextMeshPro textMeshPro = go.AddComponent<TextMeshPro>();
                    textMeshPro.alignment = TextAlignmentOptions.Center;
                    textMeshPro.fontSize = 96;
                    textMeshPro.text = "@";
                    textMeshPro.color = new Color32(255, 255, 0, 255);
                }
                else
                {
                    // TextMesh
                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0, 0, 0);

                    TextMesh textMesh = go.AddComponent<TextMesh>();
                    // The renderer gets the font's material so the legacy mesh draws with that
                    // font's texture.
                    textMesh.GetComponent<Renderer>().sharedMaterial = TheFont.material;
                    textMesh.font = TheFont;
                    textMesh.anchor = TextAnchor.MiddleCenter;
                    textMesh.fontSize = 96;
                    textMesh.color = new Color32(255, 255, 0, 255);
                    textMesh.text = "@";
                }



            }

        }


        
    }
}

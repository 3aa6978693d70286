// Stand-in for Unity's engine and UI (UnityEngine, UnityEngine.UI): Canvas, CanvasGroup, the plain UI graphics and Button.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine {
    public class Canvas : Behaviour {
        public float scaleFactor { get; set; } = 1;
    }

    public class CanvasGroup : Behaviour {
        public float alpha { get; set; } = 1;
    }
}

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour {
        Material m_Material;
        Color m_CrossFade = Color.white; // the canvas renderer's colour, which multiplies color
        public virtual Color color { get; set; } = Color.white;
        public virtual Material material { get => m_Material ??= new Material(); set => m_Material = value; }
        public RectTransform rectTransform => transform as RectTransform;

        // Unity tweens the canvas renderer's colour; here it is set at once.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) {
            m_CrossFade = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, m_CrossFade.a);
        }
    }

    public class Image : Graphic {
        float m_Fill = 1;
        public Sprite sprite { get; set; }
        public float fillAmount { get => m_Fill; set => m_Fill = Mathf.Clamp01(value); }
    }

    public class RawImage : Graphic {
        public Texture texture { get; set; }
    }

    public class Text : Graphic {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;

        // Estimates: half a font size per character of the longest line, 1.2 font sizes per line.
        public float preferredWidth {
            get {
                int longest = 0;
                foreach (string l in (text ?? "").Split('\n')) longest = Math.Max(longest, l.Length);
                return 0.5f * fontSize * longest;
            }
        }
        public float preferredHeight => 1.2f * fontSize * (text ?? "").Split('\n').Length;
    }

    public class Button : MonoBehaviour, IPointerClickHandler {
        public class ButtonClickedEvent : UnityEvent { }

        public bool interactable { get; set; } = true;
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData) {
            if (live && interactable) onClick.Invoke();
        }
    }
}

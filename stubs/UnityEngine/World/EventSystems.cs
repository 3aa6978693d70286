// Stand-in for Unity's UI event system (UnityEngine.EventSystems): pointer handler interfaces and their event data.
namespace UnityEngine.EventSystems {
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class EventSystem : MonoBehaviour { }

    public class PointerEventData {
        /// <summary>
        /// The eventSystem argument is dropped here; Unity's event data keeps it.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
    }
}

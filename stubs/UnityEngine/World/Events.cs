// Stand-in for Unity's engine (UnityEngine.Events): UnityAction and UnityEvent (AddListener, Invoke).
using System.Collections.Generic;

namespace UnityEngine.Events {
    public delegate void UnityAction();

    public class UnityEvent {
        internal List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() {
            foreach (var call in calls.ToArray()) call();
        }
    }
}

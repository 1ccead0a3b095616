// Stand-in for the engine's UnityEvent and UnityAction (runtime listeners only; a copied event
// starts without listeners, as the engine's Instantiate leaves runtime listeners behind).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [System.Serializable]
    public class UnityEvent
    {
        [System.NonSerialized] private List<UnityAction> listeners;

        private List<UnityAction> Listeners => listeners ?? (listeners = new List<UnityAction>());

        public void AddListener(UnityAction call) => Listeners.Add(call);

        public void Invoke()
        {
            foreach (var call in Listeners.ToArray())
                call();
        }
    }
}

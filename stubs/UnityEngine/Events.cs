// Stand-in for UnityEngine.Events: the UnityAction delegates and the UnityEvent lists of listeners that the UI
// controls fire (Button.onClick, Toggle/Slider/Dropdown/InputField.onValueChanged, InputField.onEndEdit).
// Listeners wired in the inspector are plain listeners added by the start program when it builds a scene.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [System.Serializable]
    public abstract class UnityEventBase
    {
        public abstract void RemoveAllListeners();
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> mListeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { mListeners.Add(call); }
        public void RemoveListener(UnityAction call) { mListeners.Remove(call); }
        public override void RemoveAllListeners() { mListeners.Clear(); }

        // Listeners added or removed by a listener take effect from the next Invoke.
        public void Invoke()
        {
            foreach (UnityAction l in mListeners.ToArray()) l();
        }
    }

    [System.Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> mListeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { mListeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { mListeners.Remove(call); }
        public override void RemoveAllListeners() { mListeners.Clear(); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> l in mListeners.ToArray()) l(arg0);
        }
    }
}

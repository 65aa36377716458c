// Stand-in for UnityEngine.UI and UnityEngine.Events: the controls hold what the user typed, chose or clicked;
// nothing is drawn.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction calls;

        public void AddListener(UnityAction call)
        {
            calls += call;
        }

        public void Invoke()
        {
            calls?.Invoke();
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = string.Empty;
    }

    public class Image : MonoBehaviour
    {
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class InputField : MonoBehaviour
    {
        /// <summary>
        /// Setting text here only stores it, whereas Unity's InputField.text setter also raises
        /// onValueChanged.
        /// </summary>
        public string text = string.Empty;
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn;
    }
}

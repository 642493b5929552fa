// Stand-in for Unity's UI and events (part of the engine): the text, image, button and slider
// members that the game's scripts and the start call.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }

    public class UnityEvent<T0>
    {
        UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) => calls += call;
        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        float fill = 1f;
        public float fillAmount { get => fill; set => fill = Math.Clamp(value, 0f, 1f); }
    }

    public class Button : Behaviour
    {
        // The event system's selected button.
        internal static Button selected;
        public UnityEvent onClick = new UnityEvent();
        public void Select() => selected = this;
    }

    public class Slider : Behaviour
    {
        float current;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        // Stands for the EventTrigger entry that the scene wires to the slider's drag end.
        public UnityEvent onEndDrag = new UnityEvent();

        public float value {
            get => current;
            set {
                value = Math.Clamp(value, 0f, 1f);
                if(value != current){
                    current = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}

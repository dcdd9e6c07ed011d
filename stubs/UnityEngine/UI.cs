// Stand-in for the game engine's UI and event types (UnityEngine.UI, UnityEngine.Events): buttons,
// toggles, images and the listener lists that a scene wires to the game's methods.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            calls.Add(call);
        }

        public void RemoveAllListeners()
        {
            calls.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            calls.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : Component
    {
        private Color shown;

        public Color color
        {
            get => shown;
            // Printing a changed colour through RenderLog is stub-only; Unity's Graphic just marks
            // itself for redraw.
            set
            {
                if (!shown.Equals(value))
                {
                    RenderLog.Show(this, "colour " + value);
                }
                shown = value;
            }
        }
    }

    public class Image : Graphic
    {
    }

    public class Button : Component
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    public class Toggle : Component
    {
        private bool on = true;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        /// <summary>
        /// A change calls the onValueChanged listeners with the new value.
        /// </summary>
        public bool isOn
        {
            get => on;
            set
            {
                if (on != value)
                {
                    on = value;
                    // The on/off line is stub-only; Unity's Toggle updates its graphic, then calls
                    // the listeners the same way.
                    RenderLog.Show(this, value ? "on" : "off");
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}

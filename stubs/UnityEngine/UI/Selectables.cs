// Stand-in for Unity UI: Selectable, Button, Slider and Toggle (with host-facing Click and value setters), LayoutRebuilder.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>A mouse click: raises onClick unless the button is inactive, disabled or not interactable.</summary>
        public void Click() { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
    }

    public class Slider : Selectable
    {
        float _value;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();
        public float value { get => _value; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float v, bool notify)
        {
            v = Mathf.Clamp(v, minValue, maxValue);
            if (_value == v) return;
            _value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class Toggle : Selectable
    {
        bool _isOn = true;
        public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();
        public bool isOn { get => _isOn; set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); } }
        public void SetIsOnWithoutNotify(bool value) => _isOn = value;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here, while Unity recalculates the layout under the root at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

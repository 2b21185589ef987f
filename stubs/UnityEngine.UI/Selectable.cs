// Stand-in for UnityEngine.UI (Unity UI): Selectable, Button, Toggle, Slider, InputField.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            // Only stores the flag; Unity's setter also refreshes the transition state and, when
            // turned off while selected, deselects the object.
            set { m_Interactable = value; }
        }

        public virtual bool IsInteractable()
        {
            // Reads only the flag; Unity also turns this false when a parent CanvasGroup blocks
            // interaction.
            return m_Interactable;
        }

        // Through the EventSystem when there is one (the old selection is deselected); without one, selects directly.
        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es != null)
            {
                if (!es.alreadySelecting)
                {
                    es.SetSelectedGameObject(gameObject);
                }
                return;
            }
            // Unity does nothing here when there is no EventSystem; this stub calls OnSelect
            // directly.
            OnSelect(null);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); }
            set { m_OnClick = value; }
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (graphic != null)
            {
                // The graphic's alpha always changes at once (duration 0), whereas with Unity's
                // default Fade transition it fades over 0.1 seconds.
                graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, 0f, true);
            }
            if (sendCallback && onValueChanged != null)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_MinValue = 0f;
        [SerializeField] float m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float maxValue
        {
            get { return m_MaxValue; }
            set { if (m_MaxValue != value) { m_MaxValue = value; Set(m_Value, true); } }
        }

        public virtual float value
        {
            get { return m_WholeNumbers ? (float)Math.Round(m_Value) : m_Value; }
            set { Set(value, true); }
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float lo = Math.Min(m_MinValue, m_MaxValue);
            float hi = Math.Max(m_MinValue, m_MaxValue);
            float newValue = Clamp(input, lo, hi);
            if (m_WholeNumbers)
            {
                newValue = (float)Math.Round(newValue);
            }
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback && onValueChanged != null)
            {
                onValueChanged.Invoke(newValue);
            }
        }

        static float Clamp(float v, float lo, float hi)
        {
            return v < lo ? lo : (v > hi ? hi : v);
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] protected string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [NonSerialized] bool m_Focused;

        public Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; UpdateLabel(); }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit ?? (m_OnEndEdit = new SubmitEvent()); }
            set { m_OnEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged ?? (m_OnValueChanged = new OnChangeEvent()); }
            set { m_OnValueChanged = value; }
        }

        // True between Select/ActivateInputField and the end of the edit (DeactivateInputField, deselect, disable).
        public bool isFocused
        {
            get { return m_Focused; }
        }

        public string text
        {
            get { return m_Text ?? ""; }
            set { SetText(value, true); }
        }

        void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            // Only the character limit is applied here; Unity's setter also strips characters by
            // content type and line type.
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
            {
                value = value.Substring(0, m_CharacterLimit);
            }
            if (value == m_Text)
            {
                return;
            }
            m_Text = value;
            UpdateLabel();
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Text);
            }
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_Text;
            }
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
        }

        public void ActivateInputField()
        {
            if (!IsInteractable() || !gameObject.activeInHierarchy)
            {
                return;
            }
            // Focus is set at once, whereas Unity sets a flag and focuses the field on its next
            // LateUpdate.
            m_Focused = true;
        }

        // Ends the edit: unfocuses and raises onEndEdit with the text, as Unity does.
        public void DeactivateInputField()
        {
            if (!m_Focused)
            {
                return;
            }
            m_Focused = false;
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
            onEndEdit.Invoke(text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            ActivateInputField();
        }

        // The keys a focused field takes itself: Escape cancels the edit (Return, in a multi-line chat bar, does not end it).
        void Update()
        {
            if (m_Focused && Input.GetKeyDown(KeyCode.Escape))
            {
                // The text typed so far is kept, whereas Unity's Escape puts back the text from
                // before the edit.
                DeactivateInputField();
            }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
        }

        protected virtual void OnDisable()
        {
            DeactivateInputField();
        }

        /// <summary>Stand-in for typing in the field and pressing Return: focuses it, sets the text (onValueChanged),
        /// then ends the edit (onEndEdit) and unfocuses.</summary>
        public void TypeAndEndEdit(string text)
        {
            m_Focused = true;
            this.text = text;
            DeactivateInputField();
        }
    }
}

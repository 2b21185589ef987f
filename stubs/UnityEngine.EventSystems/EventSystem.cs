// Stand-in for UnityEngine.EventSystems (Unity UI): UIBehaviour, EventSystem (current, selection), BaseEventData, select handlers.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return enabled && gameObject.activeInHierarchy;
        }
    }

    public interface IEventSystemHandler { }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public abstract class AbstractEventData
    {
        protected bool m_Used;

        public virtual void Use() { m_Used = true; }
        public virtual void Reset() { m_Used = false; }
        public virtual bool used { get { return m_Used; } }
    }

    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }
    }

    // Keeps the selected UI object; Selectable.Select() goes through it.
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;

        public static EventSystem current
        {
            get { return s_Current == null ? null : s_Current; }
            set { s_Current = value; }
        }

        public GameObject firstSelectedGameObject;

        [System.NonSerialized] GameObject m_CurrentSelected;
        [System.NonSerialized] bool m_SelectionGuard;

        static EventSystem()
        {
            Engine.OnReset += () => s_Current = null;
        }

        public bool alreadySelecting { get { return m_SelectionGuard; } }

        protected virtual void OnEnable()
        {
            if (s_Current == null)
            {
                s_Current = this;
            }
        }

        protected virtual void OnDisable()
        {
            // Disabling the current system leaves current null even if another EventSystem is
            // still enabled; Unity keeps a list of enabled systems and makes the next one in that
            // list current.
            if (ReferenceEquals(s_Current, this))
            {
                s_Current = null;
            }
        }

        protected virtual void Start()
        {
            if (firstSelectedGameObject != null && m_CurrentSelected == null)
            {
                SetSelectedGameObject(firstSelectedGameObject);
            }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + (selected == null ? "null" : selected.name) + " while already selecting an object.");
                return;
            }
            if (selected == m_CurrentSelected)
            {
                return;
            }
            m_SelectionGuard = true;
            try
            {
                GameObject old = m_CurrentSelected;
                m_CurrentSelected = selected;
                if (old != null)
                {
                    // Handlers are called on every component found, enabled or not; Unity's
                    // ExecuteEvents skips behaviours that are not active and enabled.
                    foreach (IDeselectHandler handler in old.GetComponents<IDeselectHandler>())
                    {
                        handler.OnDeselect(pointer);
                    }
                }
                if (selected != null)
                {
                    foreach (ISelectHandler handler in selected.GetComponents<ISelectHandler>())
                    {
                        handler.OnSelect(pointer);
                    }
                }
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }
    }
}

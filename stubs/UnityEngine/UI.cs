// Stand-in for the Unity engine's UI (UnityEngine.UI, .EventSystems, .Events): the components keep
// their state only. There is no renderer: when a Text's content changes, it prints
// [ObjectName] text (only the appended part when the change only appends).
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
        /// <summary>Instantiate keeps a prefab's listeners, retargeted to the clone's objects.</summary>
        internal void CopyTo(UnityEvent copy, Func<Object, Object> remap)
        {
            // Unity's Instantiate carries over only persistent listeners set in the editor, not
            // those added with AddListener. Here every listener is copied, and one whose target is
            // an engine Object is rebound to remap's result for that target.
            foreach (var l in listeners)
                copy.listeners.Add(l.Target is Object o ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), remap(o), l.Method) : l);
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        void Awake() { current = this; }
        public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
        /// <summary>Nothing is rendered, so a raycast finds nothing.</summary>
        public void RaycastAll(PointerEventData eventDataPosition, List<RaycastResult> raycastResults) { }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class MaskableGraphic : Graphic { }

    public class Font : Object { }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;

        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (value == m_Text) return;
                string before = m_Text;
                m_Text = value;
                Print(name, before, value);
            }
        }

        /// <summary>Prints [owner] text, or only the appended part when the change only appends.</summary>
        internal static void Print(string owner, string before, string after)
        {
            if (string.IsNullOrEmpty(after)) return;
            string shown = !string.IsNullOrEmpty(before) && after.StartsWith(before) ? after.Substring(before.Length) : after;
            Debug.Log("[" + owner + "] " + shown.Trim('\n'));
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
        public bool preserveAspect;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [SerializeField] string m_Text = "";
        public Text textComponent;
        public int characterLimit;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();

        /// <summary>Typing selects the field, as clicking into it would.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                // characterLimit is never applied and onValueChanged fires even when the value is
                // unchanged. Unity's InputField cuts the text to a positive limit and ignores an
                // equal value.
                m_Text = value ?? "";
                if (textComponent != null) textComponent.text = m_Text;
                if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
                onValueChanged.Invoke(m_Text);
            }
        }
    }

    public class Toggle : Selectable
    {
        public bool isOn;
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// value is a plain field, neither clamped to minValue and maxValue nor raising an event,
        /// unlike Unity's Slider.
        /// </summary>
        public float value, minValue, maxValue = 1;
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public float verticalNormalizedPosition = 1;
    }

    public class LayoutGroup : UIBehaviour
    {
        public float spacing;
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
        public Vector2 effectDistance = new Vector2(1, -1);
    }

    public class Outline : Shadow { }
}

namespace UnityEngine
{
    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Canvas : Behaviour { }
}

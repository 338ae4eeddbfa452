// Stand-in for the Unity engine: UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events,
// UnityEngine.SceneManagement, and the canvas types of UnityEngine. Holds state only; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft }

    public enum RenderMode { ScreenSpaceOverlay, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
    }

    public static class RectTransformUtility
    {
        // Screen-space overlay canvases only: world units are screen pixels.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return new Vector2(worldPoint.x, worldPoint.y); }

        /// <summary>
        /// cam is ignored and the result is always true here; Unity projects through the camera
        /// when one is given, and returns false when the ray misses the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }

        /// <summary>
        /// The rect is returned unchanged, whereas Unity snaps it to the pixel grid.
        /// </summary>
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) { return rectTransform.rect; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        // A listener wired in the editor: a target object, a method name and an optional argument.
        // Instantiate points these at the copies; listeners added at run time are not copied.
        protected readonly List<KeyValuePair<Object, KeyValuePair<string, object>>> persistent = new List<KeyValuePair<Object, KeyValuePair<string, object>>>();

        /// <summary>Host API: what wiring a button in the editor does.</summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            persistent.Add(new KeyValuePair<Object, KeyValuePair<string, object>>(target, new KeyValuePair<string, object>(methodName, argument)));
        }

        internal UnityEventBase CopyPersistent(Func<Object, Object> remap)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var p in persistent) copy.persistent.Add(new KeyValuePair<Object, KeyValuePair<string, object>>(remap(p.Key), p.Value));
            return copy;
        }

        protected void InvokePersistent(object[] args)
        {
            foreach (var p in persistent.ToArray())
            {
                if (!p.Key) continue;
                object[] a = p.Value.Value != null ? new[] { p.Value.Value } : args;
                MethodInfo m = p.Key.GetType().GetMethods().FirstOrDefault(x => x.Name == p.Value.Key && x.GetParameters().Length == a.Length);
                if (m == null) Debug.LogError("Missing method " + p.Value.Key + " on " + p.Key);
                else m.Invoke(p.Key, a);
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (UnityAction c in calls.ToArray()) c();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public bool IsActive() { return isActiveAndEnabled; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        void OnEnable() { current = this; }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, null); }

        /// <summary>
        /// Only the property is set in this stub; Unity also sends deselect and select events to
        /// the old and new objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { currentSelectedGameObject = selected; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        Material ownMaterial;
        static Material defaultMaterial;

        /// <summary>The graphic's material; without one of its own, the UI's shared default material.</summary>
        public Material material
        {
            get { return ownMaterial ?? (defaultMaterial ?? (defaultMaterial = new Material(Shader.Find("UI/Default")))); }
            set { ownMaterial = value; }
        }

        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        /// <summary>
        /// Null in this stub, whereas Unity's Graphic returns a built-in white texture.
        /// </summary>
        public virtual Texture mainTexture { get { return null; } }
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public bool resizeTextForBestFit;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;

        /// <summary>
        /// A missing sprite gives null here, whereas Unity falls back to the material's main
        /// texture or a white texture; RawImage below differs from Unity in the same way.
        /// </summary>
        public override Texture mainTexture { get { return sprite == null ? null : sprite.texture; } }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;

        public override Texture mainTexture { get { return texture; } }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;

        /// <summary>The nearest active selectable below this one on the screen.</summary>
        public Selectable FindSelectableOnDown()
        {
            Vector3 here = transform.position;
            Selectable best = null;
            float bestScore = 0;
            foreach (Selectable s in FindObjectsOfType<Selectable>())
            {
                if (s == this || !s.IsActive() || !s.interactable) continue;
                Vector3 v = s.transform.position - here;
                float down = -v.y;
                if (down <= 0) continue;
                float score = down / v.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = s; }
            }
            return best;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>A user's click: invokes onClick when the button is active and interactable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // No mouse-button check is made here; Unity's Button reacts only to the left button.
            if (IsActive() && interactable) onClick.Invoke();
        }
    }

    public class InputField : Selectable, IPointerClickHandler
    {
        public Text textComponent;
        public Graphic placeholder;
        string content = "";

        public bool isFocused { get; private set; }

        public string text
        {
            get { return content; }
            set
            {
                // No value-changed event is raised in this stub, unlike Unity's InputField.
                content = value ?? "";
                if (textComponent != null) textComponent.text = content;
            }
        }

        public void ActivateInputField() { isFocused = true; }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
            ActivateInputField();
        }
    }

    public class Scrollbar : Selectable
    {
        public float value;
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public float verticalNormalizedPosition = 1;
    }
}

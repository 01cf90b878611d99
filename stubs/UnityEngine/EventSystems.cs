// Part of a plain stand-in for the Unity engine, written for this project: the event system, UI
// raycasts against the screen rectangles of the graphics, and pointer events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

	public enum EventTriggerType { BeginDrag = 13, Drag = 5 }

	// The editor's event wiring on an object: each entry's callback runs on its pointer event.
	public class EventTrigger : MonoBehaviour, IBeginDragHandler, IDragHandler
	{
		public class TriggerEvent : UnityEvent<BaseEventData> { }

		public class Entry
		{
			public EventTriggerType eventID;
			public TriggerEvent callback = new TriggerEvent();
		}

		public List<Entry> triggers = new List<Entry>();

		void Run(EventTriggerType id, BaseEventData data)
		{
			foreach (Entry e in triggers)
				if (e.eventID == id) e.callback.Invoke(data);
		}

		public void OnBeginDrag(PointerEventData eventData) => Run(EventTriggerType.BeginDrag, eventData);
		public void OnDrag(PointerEventData eventData) => Run(EventTriggerType.Drag, eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
		public virtual bool IsActive() => isActiveAndEnabled;
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public Vector2 position { get; set; }
		public InputButton button { get; set; }
		public bool eligibleForClick { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject rawPointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();
		[NonSerialized] readonly Dictionary<PointerEventData.InputButton, PointerEventData> presses = new Dictionary<PointerEventData.InputButton, PointerEventData>();

		public static EventSystem current
		{
			get
			{
				systems.RemoveAll(s => s == null);
				return systems.Count > 0 ? systems[0] : null;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!systems.Contains(this)) systems.Add(this);
		}

		protected override void OnDisable()
		{
			systems.Remove(this);
			base.OnDisable();
		}

		// Every active, enabled raycast-target graphic whose screen rectangle holds the position,
		// topmost (drawn last: later in a depth-first walk of the scene) first.
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			var hits = new List<Graphic>();
			foreach (GameObject root in Host.RootObjects) Collect(root.transform, eventData.position, hits);
			for (int i = hits.Count - 1; i >= 0; i--)
			{
				raycastResults.Add(new RaycastResult
				{
					gameObject = hits[i].gameObject,
				});
			}
		}

		static void Collect(Transform t, Vector2 point, List<Graphic> hits)
		{
			GameObject go = t.gameObject;
			if (!go.activeSelf) return;
			foreach (Canvas canvas in go.GetComponents<Canvas>())
				if (!canvas.enabled || canvas.renderMode == RenderMode.WorldSpace) return;
			Graphic g = go.GetComponent<Graphic>();
			if (g != null && g.enabled && g.raycastTarget && g.transform is RectTransform rt && Contains(rt, point))
				hits.Add(g);
			for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), point, hits);
		}

		static bool Contains(RectTransform rt, Vector2 p)
		{
			var corners = new Vector3[4];
			rt.GetWorldCorners(corners);
			float minX = Math.Min(Math.Min(corners[0].x, corners[1].x), Math.Min(corners[2].x, corners[3].x));
			float maxX = Math.Max(Math.Max(corners[0].x, corners[1].x), Math.Max(corners[2].x, corners[3].x));
			float minY = Math.Min(Math.Min(corners[0].y, corners[1].y), Math.Min(corners[2].y, corners[3].y));
			float maxY = Math.Max(Math.Max(corners[0].y, corners[1].y), Math.Max(corners[2].y, corners[3].y));
			return p.x >= minX && p.x <= maxX && p.y >= minY && p.y <= maxY;
		}

		// host: a mouse button went down at a screen position: IPointerDownHandler on the first object
		// from the topmost graphic up that has one; that object (or the click handler above the graphic)
		// is remembered as pressed. Returns the pressed object or null.
		public GameObject PointerDown(Vector2 position, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
		{
			var data = new PointerEventData(this) { position = position, button = button, eligibleForClick = true };
			var results = new List<RaycastResult>();
			RaycastAll(data, results);
			GameObject over = results.Count > 0 ? results[0].gameObject : null;
			data.rawPointerPress = over;
			data.pointerPress = ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(data)) ?? HandlerAbove<IPointerClickHandler>(over);
			presses[button] = data;
			return data.pointerPress;
		}

		// host: the mouse moved with a button held: the first move begins a drag of the handler above
		// the pressed graphic (IBeginDragHandler), and every move drags it (IDragHandler).
		public void PointerMove(Vector2 position, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
		{
			if (!presses.TryGetValue(button, out PointerEventData data)) return;
			data.position = position;
			if (data.pointerDrag == null)
			{
				data.pointerDrag = HandlerAbove<IDragHandler>(data.rawPointerPress);
				if (data.pointerDrag == null) return;
				data.eligibleForClick = false;
				Execute<IBeginDragHandler>(data.pointerDrag, h => h.OnBeginDrag(data));
			}
			Execute<IDragHandler>(data.pointerDrag, h => h.OnDrag(data));
		}

		// host: the mouse button went up at a screen position: IPointerUpHandler on the pressed object,
		// then IPointerClickHandler if the button was released over that same object.
		public void PointerUp(Vector2 position, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
		{
			if (!presses.TryGetValue(button, out PointerEventData data)) return;
			presses.Remove(button);
			data.position = position;
			var results = new List<RaycastResult>();
			RaycastAll(data, results);
			GameObject over = results.Count > 0 ? results[0].gameObject : null;
			if (data.pointerPress == null) return;
			Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
			if (data.eligibleForClick && data.pointerPress == HandlerAbove<IPointerClickHandler>(over))
			{
				Execute<IPointerClickHandler>(data.pointerPress, h => h.OnPointerClick(data));
			}
			data.pointerPress = null;
			data.rawPointerPress = null;
		}

		// The handlers on an object: components implementing T that are active and enabled behaviours.
		static List<T> Handlers<T>(GameObject go) where T : class, IEventSystemHandler
		{
			var list = new List<T>();
			if (go == null) return list;
			foreach (Component c in go.GetComponents<Component>())
				if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
			return list;
		}

		static bool Execute<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
		{
			List<T> handlers = Handlers<T>(go);
			foreach (T h in handlers)
			{
				try { call(h); }
				catch (Exception e) { Host.Report(e); }
			}
			return handlers.Count > 0;
		}

		static GameObject HandlerAbove<T>(GameObject go) where T : class, IEventSystemHandler
		{
			for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
				if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
			return null;
		}

		static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
		{
			GameObject target = HandlerAbove<T>(go);
			if (target != null) Execute(target, call);
			return target;
		}
	}
}

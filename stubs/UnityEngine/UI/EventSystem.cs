// Stand-in for UnityEngine.EventSystems.EventSystem: tracks the selected object and sends select,
// deselect and move events to the handlers on it. No input module runs here; the host
// drives navigation with Move (what an input module does with a pad or keyboard).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> _systems = new List<EventSystem>();

		[SerializeField] private GameObject m_FirstSelected;
		[SerializeField] private bool m_sendNavigationEvents = true;
		private GameObject _currentSelected;
		private bool _selectionGuard;

		/// <summary>The first enabled event system; setting one moves it to the front.</summary>
		public static EventSystem current
		{
			get
			{
				_systems.RemoveAll(s => !s);
				return _systems.Count > 0 ? _systems[0] : null;
			}
			set
			{
				if (!value)
					return;
				_systems.Remove(value);
				_systems.Insert(0, value);
			}
		}

		public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }

		public GameObject currentSelectedGameObject { get { return _currentSelected; } }

		public bool sendNavigationEvents { get { return m_sendNavigationEvents; } set { m_sendNavigationEvents = value; } }

		public bool alreadySelecting { get { return _selectionGuard; } }

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!_systems.Contains(this))
				_systems.Add(this);
		}

		protected override void OnDisable()
		{
			_systems.Remove(this);
			base.OnDisable();
		}

		/// <summary>Input modules are not part of this stand-in, so there is nothing to gather.</summary>
		public void UpdateModules()
		{
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			SetSelectedGameObject(selected, null);
		}

		/// <summary>Deselects the old object and selects the new one, raising OnDeselect/OnSelect on
		/// their handlers. A null event data is replaced by a fresh one.</summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
		{
			if (_selectionGuard)
			{
				Debug.LogError("Attempting to select " + (selected ? selected.name : "null") + " while already selecting an object.");
				return;
			}
			if (selected == _currentSelected)
				return;

			_selectionGuard = true;
			BaseEventData data = pointer ?? new BaseEventData(this);
			GameObject previous = _currentSelected;
			_currentSelected = selected;
			Execute<IDeselectHandler>(previous, h => h.OnDeselect(data));
			Execute<ISelectHandler>(selected, h => h.OnSelect(data));
			_selectionGuard = false;
		}

		/// <summary>Host hook: a navigation move (pad stick or arrow key) on the selected object.</summary>
		public void Move(MoveDirection direction)
		{
			if (!sendNavigationEvents || !_currentSelected)
				return;
			var data = new AxisEventData(this) { moveDir = direction };
			Execute<IMoveHandler>(_currentSelected, h => h.OnMove(data));
		}

		private static void Execute<T>(GameObject target, System.Action<T> call) where T : class
		{
			if (!target || !target.activeInHierarchy)
				return;
			foreach (Component component in target.GetComponents<Component>())
			{
				T handler = component as T;
				var behaviour = component as Behaviour;
				if (handler != null && (behaviour == null || behaviour.isActiveAndEnabled))
					call(handler);
			}
		}
	}
}

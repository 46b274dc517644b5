// Stand-in for UnityEngine.EventSystems event data, handler interfaces, MoveDirection and
// UIBehaviour (the MonoBehaviour base of every UI component).
namespace UnityEngine.EventSystems
{
	public enum MoveDirection { Left, Up, Right, Down, None }

	public class BaseEventData
	{
		private readonly EventSystem _eventSystem;

		public BaseEventData(EventSystem eventSystem) { _eventSystem = eventSystem; }

		/// <summary>The object selected in the event system the event came from.</summary>
		public GameObject selectedObject
		{
			get { return _eventSystem ? _eventSystem.currentSelectedGameObject : null; }
			set { if (_eventSystem) _eventSystem.SetSelectedGameObject(value, this); }
		}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public class AxisEventData : BaseEventData
	{
		public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

		public MoveDirection moveDir { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

	/// <summary>Base of the UI components. OnEnable/OnDisable are virtual so derived stand-ins
	/// extend them; the engine finds them by reflection.</summary>
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }

		public virtual bool IsActive() { return isActiveAndEnabled; }
	}
}

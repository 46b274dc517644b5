// Stand-in for UnityEngine.UI.Button: onClick runs its listeners when the button is submitted or
// clicked through the event system while active and interactable (the host may also call
// onClick.Invoke() directly).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, ISubmitHandler, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		private void Press()
		{
			if (IsActive() && IsInteractable())
				m_OnClick.Invoke();
		}

		public virtual void OnSubmit(BaseEventData eventData) { Press(); }

		public virtual void OnPointerClick(PointerEventData eventData) { Press(); }
	}
}

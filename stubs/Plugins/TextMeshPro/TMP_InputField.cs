// Stand-in for TextMeshPro's TMP_InputField: holds its text and whether it is being edited. There
// is no keyboard here: the host sets text directly; ending the edit raises onEndEdit.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable, ISubmitHandler
	{
		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] protected SubmitEvent m_OnEndEdit = new SubmitEvent();

		public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }

		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }

		public bool isFocused { get; private set; }

		public void ActivateInputField()
		{
			if (IsActive() && IsInteractable())
				isFocused = true;
		}

		public void DeactivateInputField()
		{
			if (!isFocused)
				return;
			isFocused = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		/// <summary>Submitting starts editing, or ends it when already editing.</summary>
		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (isFocused)
				DeactivateInputField();
			else
				ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}

		protected override void OnDisable()
		{
			DeactivateInputField();
			base.OnDisable();
		}
	}
}

// Stand-in for UnityEngine.UI.Dropdown: a list of options and the index of the chosen one; choosing
// another index raises onValueChanged. No pop-up list is shown.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] private string m_Text;

			public OptionData() { }
			public OptionData(string text) { m_Text = text; }

			public string text { get { return m_Text; } set { m_Text = value; } }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] private List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] private int m_Value;
		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }

		public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		/// <summary>Index of the chosen option, kept within the option list.</summary>
		public int value
		{
			get { return m_Value; }
			set
			{
				int newValue = Mathf.Clamp(value, 0, Mathf.Max(0, m_Options.Count - 1));
				if (newValue == m_Value)
					return;
				m_Value = newValue;
				m_OnValueChanged.Invoke(newValue);
			}
		}
	}
}

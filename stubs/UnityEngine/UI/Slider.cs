// Stand-in for UnityEngine.UI.Slider: a value between minValue and maxValue; changing it raises
// onValueChanged, and left/right moves step it by a tenth of the range.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] private float m_MinValue = 0f;
		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] private bool m_WholeNumbers = false;
		[SerializeField] private float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public virtual float value { get { return m_Value; } set { Set(value); } }

		/// <summary>The value as a share of the range, 0..1.</summary>
		public float normalizedValue
		{
			get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, m_Value); }
			set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
		}

		private void Set(float input)
		{
			float newValue = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
			if (m_WholeNumbers)
				newValue = Mathf.Round(newValue);
			if (m_Value == newValue)
				return;
			m_Value = newValue;
			m_OnValueChanged.Invoke(newValue);
		}

		public override void OnMove(AxisEventData eventData)
		{
			float step = m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f;
			if (eventData.moveDir == MoveDirection.Left && IsInteractable())
				Set(m_Value - step);
			else if (eventData.moveDir == MoveDirection.Right && IsInteractable())
				Set(m_Value + step);
			else
				base.OnMove(eventData);
		}
	}
}

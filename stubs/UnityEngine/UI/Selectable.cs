// Stand-in for UnityEngine.UI.Selectable, Navigation and ColorBlock: the base of the pad/keyboard
// navigable controls. It keeps the list of enabled selectables, follows explicit navigation links
// (other navigation modes find no neighbour here, since nothing is laid out on screen) and holds
// its colours.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct Navigation
	{
		[Flags]
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

		[SerializeField] private Mode m_Mode;
		[SerializeField] private Selectable m_SelectOnUp;
		[SerializeField] private Selectable m_SelectOnDown;
		[SerializeField] private Selectable m_SelectOnLeft;
		[SerializeField] private Selectable m_SelectOnRight;

		public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
		public Selectable selectOnUp { get { return m_SelectOnUp; } set { m_SelectOnUp = value; } }
		public Selectable selectOnDown { get { return m_SelectOnDown; } set { m_SelectOnDown = value; } }
		public Selectable selectOnLeft { get { return m_SelectOnLeft; } set { m_SelectOnLeft = value; } }
		public Selectable selectOnRight { get { return m_SelectOnRight; } set { m_SelectOnRight = value; } }
	}

	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = new Color(1f, 1f, 1f, 1f),
					highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
					pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
					disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
					colorMultiplier = 1f,
					fadeDuration = 0.1f,
				};
			}
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler
	{
		private static readonly List<Selectable> _allSelectables = new List<Selectable>();

		[SerializeField] private Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
		[SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] private bool m_Interactable = true;

		/// <summary>The enabled selectables, in the order they were enabled.</summary>
		public static List<Selectable> allSelectables
		{
			get
			{
				_allSelectables.RemoveAll(s => !s);
				return _allSelectables;
			}
		}

		public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }

		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }

		/// <summary>
		/// In Unity, turning interactable off while this is the selected object also clears the
		/// event system's selection and updates the colour state; this stub only stores the flag.
		/// </summary>
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

		protected override void OnEnable()
		{
			base.OnEnable();
			_allSelectables.Add(this);
		}

		protected override void OnDisable()
		{
			_allSelectables.Remove(this);
			base.OnDisable();
		}

		/// <summary>
		/// Only the interactable flag is read here; Unity's Selectable also returns false when an
		/// enclosing CanvasGroup blocks interaction.
		/// </summary>
		public virtual bool IsInteractable() { return m_Interactable; }

		/// <summary>Makes this the selected object of the current event system.</summary>
		public virtual void Select()
		{
			EventSystem system = EventSystem.current;
			if (system == null || system.alreadySelecting)
				return;
			system.SetSelectedGameObject(gameObject);
		}

		/// <summary>
		/// Unity moves the control to its selected colour state on select, and back on deselect;
		/// here both do nothing, so the colours are never applied.
		/// </summary>
		public virtual void OnSelect(BaseEventData eventData) { }

		public virtual void OnDeselect(BaseEventData eventData) { }

		/// <summary>Moves the selection to the neighbour in that direction, if there is one.</summary>
		public virtual void OnMove(AxisEventData eventData)
		{
			Selectable next = null;
			switch (eventData.moveDir)
			{
				case MoveDirection.Up: next = FindSelectableOnUp(); break;
				case MoveDirection.Down: next = FindSelectableOnDown(); break;
				case MoveDirection.Left: next = FindSelectableOnLeft(); break;
				case MoveDirection.Right: next = FindSelectableOnRight(); break;
			}
			if (next != null && next.IsActive())
			{
				eventData.selectedObject = next.gameObject;
			}
		}

		public virtual Selectable FindSelectableOnUp() { return Explicit(m_Navigation.selectOnUp); }
		public virtual Selectable FindSelectableOnDown() { return Explicit(m_Navigation.selectOnDown); }
		public virtual Selectable FindSelectableOnLeft() { return Explicit(m_Navigation.selectOnLeft); }
		public virtual Selectable FindSelectableOnRight() { return Explicit(m_Navigation.selectOnRight); }

		private Selectable Explicit(Selectable target)
		{
			return m_Navigation.mode == Navigation.Mode.Explicit && target ? target : null;
		}
	}
}

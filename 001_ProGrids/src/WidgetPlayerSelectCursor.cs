/*
 * A player-select cursor that moves with the left stick and stays inside the owner panel's rect.
 * While it carries a token, it is pushed out of any full character tile the token's centre enters,
 * and that tile flashes its warning. The cursor deregisters from the panel when it is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using InControl;

public class WidgetPlayerSelectCursor : WidgetCursor
{
	PanelPlayerSelect _panelPlayerSelect;



	protected override PanelCursorTokenBase GetOwnerPanel()
	{
		if (!_panelPlayerSelect)
		{
			_panelPlayerSelect = UIManager.GetPanel<PanelPlayerSelect>();
		}

		return _panelPlayerSelect;
	}

	protected override void MoveCursor(InputDevice input)
	{
		Vector2 inputVec = input.LeftStick.Vector;
		if (inputVec.magnitude > Mathf.Epsilon)
		{
			// The limits are half the panel's width and height around the anchor origin. Only the
			// axis that crosses a limit is reverted, so the cursor can still slide along an edge.
			_prevPosition = rectTransform.anchoredPosition;
			rectTransform.anchoredPosition += inputVec * _maxSpeed * Time.deltaTime;

			Rect ownerRect = GetOwnerPanel().rectTransform.rect;
			if (Mathf.Abs(rectTransform.anchoredPosition.x) > ownerRect.width / 2f)
			{
				rectTransform.anchoredPosition = rectTransform.anchoredPosition.SetX(_prevPosition.x);
			}
			if (Mathf.Abs(rectTransform.anchoredPosition.y) > ownerRect.height / 2f)
			{
				rectTransform.anchoredPosition = rectTransform.anchoredPosition.SetY(_prevPosition.y);
			}

			if (GetGrabbedToken())
			{
				PanelPlayerSelect panel = GetOwnerPanel() as PanelPlayerSelect;
				List<WidgetCharacterOption> characterOptions = panel.GetCharacterOptions();
				// Only the first full tile that contains the token's centre is handled each frame.
				for (int i = 0; i < characterOptions.Count; i++)
				{
					if (!characterOptions[i].CanPlace())
					{
						Vector3 grabbedTokenCenter = GetGrabbedToken().transform.position;
						if (ResolveRectOverlap(grabbedTokenCenter, characterOptions[i].rectTransform))
						{
							characterOptions[i].TryFlashWarning();
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// If checkPos is inside the rect's bounds, this moves the cursor along the one axis with the
	/// shortest distance to an edge and returns true. For example, with bounds x 0..100 and y 0..50
	/// and point (90, 20), the differences are left -90, right 10, up 30 and down -20. The x axis
	/// wins with 10, so the cursor moves 10 to the right.
	/// </summary>
	bool ResolveRectOverlap(Vector3 checkPos, RectTransform rectTransform)
	{
		Vec2Range bounds = new Vec2Range();
		PanelPlayerSelect panel = GetOwnerPanel() as PanelPlayerSelect;
		panel.GetRectTransformBounds(ref bounds, rectTransform, 0f);
		if (bounds.Contains(checkPos))
		{
			float upDiff = bounds.max.y - checkPos.y;
			float downDiff = bounds.min.y - checkPos.y;
			float leftDiff = bounds.min.x - checkPos.x;
			float rightDiff = bounds.max.x - checkPos.x;

			float xDiff = (Mathf.Abs(leftDiff) < Mathf.Abs(rightDiff) ? leftDiff : rightDiff);
			float yDiff = (Mathf.Abs(upDiff) < Mathf.Abs(downDiff) ? upDiff : downDiff);

			Vector2 result = (Mathf.Abs(xDiff) < Mathf.Abs(yDiff) ? new Vector2(xDiff, 0f) : new Vector2(0f, yDiff));
			transform.position += (Vector3)result;

			return true;
		}
		return false;
	}

	void OnDisable()
	{
		GetOwnerPanel().DeregisterCursor(this);
	}
}

using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using XInputDotNetPure;

/// <summary>
/// Shows stream-chat notifications that fade in, stay for _showNotificationTime, then fade out,
/// plus a spawn cooldown meter.
/// </summary>
public class PanelTwitch : PanelBase
{
	public struct Notification
	{
		public TextMeshProUGUI text;
		public float startTime;

		public Notification(TextMeshProUGUI inText, float inStartTime)
		{
			text = inText;
			startTime = inStartTime;
		}
	}

	[SerializeField] private TextMeshProUGUI _textTemplate;
	[SerializeField] private VerticalLayoutGroup _layout;
	[SerializeField] private Image _spawnCooldownMeter;
	[SerializeField] private TMP_Text _spawnCooldownText;
	[SerializeField] private float _tweenInNotificationTime = 0.3f;
	[SerializeField] private float _showNotificationTime = 3.0f;
	[SerializeField] private int _maxNotifications = 8;
	private Coroutine _notificationsRoutine = null;

	private List<Notification> _activeNotifications = new List<Notification>();

	private void Awake()
	{
		_textTemplate.gameObject.SetActive(false);
		_spawnCooldownText.gameObject.SetActive(false);
		_spawnCooldownMeter.gameObject.SetActive(false);
	}

	public void UpdateCooldownMeter(float fillAmount)
	{
		// A fill of 1 or more means the cooldown is over, so the meter and text are hidden.
		bool show = fillAmount < 1.0f;
		_spawnCooldownText.gameObject.SetActive(show);
		_spawnCooldownMeter.gameObject.SetActive(show);
		_spawnCooldownMeter.fillAmount = fillAmount;
	}

	public void ShowNotification(string text)
	{
		// If we have too many notifications, remove the first one.
		if(_activeNotifications.Count >= _maxNotifications)
		{
			if(_activeNotifications[0].text != null)
			{
				Destroy(_activeNotifications[0].text.gameObject);
			}
			// The oldest entry is dropped without a fade so the count never goes over
			// _maxNotifications.
			_activeNotifications.RemoveAt(0);
		}

		// Setup and start showing this notification
		TextMeshProUGUI newNotifText = Instantiate(_textTemplate, _layout.transform);
		newNotifText.text = text;
		newNotifText.gameObject.SetActive(true);
		StartCoroutine(ShowNotificationRoutine(newNotifText, true));

		// Add this notification to our list of active notifications.
		_activeNotifications.Add(new Notification(newNotifText, Time.time));

		// Start the removal routine that monitors the active notifications' timers to detect when they should be removed.
		if(_notificationsRoutine == null)
		{
			_notificationsRoutine = StartCoroutine(NotificationsRoutine());
		}
	}

	private IEnumerator ShowNotificationRoutine(TextMeshProUGUI notificationText, bool show)
	{
		float timer = 0.0f;
		while(timer < _tweenInNotificationTime)
		{
			timer += Time.deltaTime;
			float alpha = timer / _tweenInNotificationTime;
			if(!show) alpha = 1 - alpha;
			// Fades alpha only. Text colour is always set to white, whatever colour the template
			// had.
			notificationText.color = Color.Lerp(Color.white.SetA(0), Color.white, alpha);
			yield return null;
		}
		if(!show)
		{
			Destroy(notificationText.gameObject);
		}
	}

	private IEnumerator NotificationsRoutine()
	{
		while(_activeNotifications.Count > 0)
		{
			for(int i = 0; i < _activeNotifications.Count; i++)
			{
				// If any of the notifications have shown their text long enough, remove them from the view.
				if(Time.time > _activeNotifications[i].startTime + _showNotificationTime)
				{
					StartCoroutine(ShowNotificationRoutine(_activeNotifications[i].text, false));
					// Removing an entry moves later entries down, so i is stepped back to avoid
					// skipping the next one.
					_activeNotifications.RemoveAt(i);
					i--;
				}
			}
			yield return null;
		}
		_notificationsRoutine = null;
	}

	private void OnDisable()
	{
		// Remove all our current notifications so when we open again, they are not stale.
		for(int i = 0; i < _activeNotifications.Count; i++)
		{
			if(_activeNotifications[i].text)
			{
				Destroy(_activeNotifications[i].text.gameObject);
			}
		}
		_activeNotifications.Clear();
		// Coroutines stop when the object is disabled, so the handle is cleared here to let
		// ShowNotification start a new one.
		_notificationsRoutine = null; // Make sure this is null in case it never gets cleared in the routine.
	}
}

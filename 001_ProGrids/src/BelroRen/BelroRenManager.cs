using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using SimpleJSON;
using Trello;
using UnityEngine;

namespace BelroRen
{
	/// <summary>
	/// The bug-report tool: opens and closes PanelBelroRen (pausing the game while it is up) and
	/// posts each complete report as a card to a Trello list. The Trello address, list, key and
	/// token are settings of this component; with no address set, reports are not sent.
	/// </summary>
	public class BelroRenManager : Singleton<BelroRenManager>
	{
		private static readonly HttpClient _httpClient = new HttpClient();

		[SerializeField]
		private PanelBelroRen _panel;

		/// <summary>
		/// Base address of the Trello REST API (the part before "/cards").
		/// </summary>
		[Header("Trello")]
		[SerializeField]
		private string _trelloApiUrl = string.Empty;
		[SerializeField]
		private string _trelloListID = string.Empty;
		[SerializeField]
		private string _trelloKey = string.Empty;
		[SerializeField]
		private string _trelloToken = string.Empty;

		private bool _isBugReportInputComplete;

		/// <summary>
		/// True once the open form has been submitted with everything a report needs; the panel
		/// closes itself when it sees this.
		/// </summary>
		public bool IsBugReportInputComplete
		{
			get { return _isBugReportInputComplete; }
		}

		public bool IsPanelVisible
		{
			get
			{
				PanelBelroRen panel = GetPanel();
				return panel && panel.gameObject.activeSelf;
			}
		}

		private void Start()
		{
			PanelBelroRen panel = GetPanel();
			if (panel)
			{
				panel.Initialize(OnSubmitReport);
			}
		}

		/// <summary>
		/// The panel is this component's setting, or else the one under the UIManager.
		/// </summary>
		private PanelBelroRen GetPanel()
		{
			if (!_panel && UIManager.DoesExist())
			{
				_panel = UIManager.GetPanel<PanelBelroRen>();
			}

			return _panel;
		}

		public void ToggleBugReportPanel()
		{
			ToggleVisibility(!IsPanelVisible, true);
		}

		/// <summary>
		/// Showing the form starts a new report and pauses the game. Hiding it resumes the game
		/// only when resumeTime is set, so the form can be put away while the game stays paused.
		/// </summary>
		public void ToggleVisibility(bool visible, bool resumeTime)
		{
			PanelBelroRen panel = GetPanel();
			if (!panel)
			{
				return;
			}

			if (visible)
			{
				_isBugReportInputComplete = false;
				panel.Initialize(OnSubmitReport);
				panel.Show();
				TimeManager.timeLens.RemoveRequestsWithContext(this);
				TimeManager.timeLens.AddRequest(new LensHandle<float>(this, 0f));
			}
			else
			{
				panel.Hide();
				if (resumeTime)
				{
					TimeManager.timeLens.RemoveRequestsWithContext(this);
				}
			}
		}

		/// <summary>
		/// A report needs a title and a description; one without them is not sent and the form
		/// stays open.
		/// </summary>
		private void OnSubmitReport(ITBugReport report)
		{
			if (string.IsNullOrWhiteSpace(report.Title) || string.IsNullOrWhiteSpace(report.Description))
			{
				Debug.LogWarning("Bug report not sent: it needs a title and a description.");
				return;
			}

			_isBugReportInputComplete = true;
			StartCoroutine(PostCardRoutine(CreateCard(report)));
		}

		private TrelloCard CreateCard(ITBugReport report)
		{
			StringBuilder desc = new StringBuilder();
			desc.AppendLine(report.Description);
			desc.AppendLine();
			desc.AppendLine("Category: " + report.Category);
			desc.AppendLine("Reporter: " + (string.IsNullOrEmpty(report.Email) ? "anonymous" : report.Email));

			TrelloCard card = new TrelloCard
			{
				name = string.IsNullOrEmpty(report.Category) ? report.Title : string.Format("[{0}] {1}", report.Category, report.Title),
				desc = desc.ToString(),
				idList = _trelloListID,
			};
			if (!string.IsNullOrEmpty(report.URL))
			{
				card.urlSource = report.URL;
			}

			return card;
		}

		/// <summary>
		/// Posts the card as JSON to {address}/cards, with the key and token (when set) as query
		/// parameters, and keeps the id Trello answers with.
		/// </summary>
		private IEnumerator PostCardRoutine(TrelloCard card)
		{
			if (string.IsNullOrEmpty(_trelloApiUrl))
			{
				Debug.LogWarning("Bug report not sent: no Trello address is set.");
				yield break;
			}

			JSONNode body = JSON.Parse("{}");
			body["name"] = card.name;
			body["desc"] = card.desc;
			body["idList"] = card.idList;
			// The card's unset fields hold the text "null" and are left out.
			if (card.due != "null")
			{
				body["due"] = card.due;
			}
			if (card.urlSource != "null")
			{
				body["urlSource"] = card.urlSource;
			}

			string url = _trelloApiUrl.TrimEnd('/') + "/cards" + GetAuthQuery();
			StringContent content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
			Task<HttpResponseMessage> postTask = _httpClient.PostAsync(url, content);
			while (!postTask.IsCompleted)
			{
				yield return null;
			}

			if (postTask.IsFaulted || postTask.IsCanceled)
			{
				Exception inner = postTask.Exception != null ? postTask.Exception.GetBaseException() : null;
				Debug.LogError(new TrelloException("Could not post bug report card \"{0}\".", inner, card.name).Message);
				yield break;
			}

			HttpResponseMessage response = postTask.Result;
			Task<string> readTask = response.Content.ReadAsStringAsync();
			while (!readTask.IsCompleted)
			{
				yield return null;
			}

			if (!response.IsSuccessStatusCode)
			{
				Debug.LogError(new TrelloException("Trello refused bug report card \"{0}\" ({1}).", card.name, (int)response.StatusCode).Message);
				yield break;
			}

			JSONNode answer = readTask.IsFaulted ? null : JSON.Parse(readTask.Result);
			if (answer != null)
			{
				string id = answer["id"];
				if (!string.IsNullOrEmpty(id))
				{
					card.id = id;
				}
			}

			Debug.Log(string.Format("Bug report posted as Trello card \"{0}\" (id {1}).", card.name, card.id));
		}

		private string GetAuthQuery()
		{
			List<string> parameters = new List<string>();
			if (!string.IsNullOrEmpty(_trelloKey))
			{
				parameters.Add("key=" + Uri.EscapeDataString(_trelloKey));
			}
			if (!string.IsNullOrEmpty(_trelloToken))
			{
				parameters.Add("token=" + Uri.EscapeDataString(_trelloToken));
			}

			return parameters.Count > 0 ? "?" + string.Join("&", parameters) : string.Empty;
		}
	}
}

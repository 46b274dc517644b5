// Stand-in for the Trello REST API's card upload (POST <address>/cards), which can't be reached here: a small HTTP
// server on 127.0.0.1 that a host or test starts. It receives each card, keeps it and prints it, and answers with
// the card and the id it gives it, as Trello does. It checks no key or token; none is needed or made up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace TrelloReplacement
{
	/// <summary>A card as it arrived: the fields the request body carried (null when absent) and the id handed out.</summary>
	public sealed class ReceivedCard
	{
		public string Id;
		public string Name;
		public string Desc;
		public string IdList;
		public string Due;
		public string UrlSource;
	}

	public sealed class TrelloServer : IDisposable
	{
		readonly TcpListener _listener;
		readonly TextWriter _log;
		readonly List<ReceivedCard> _cards = new List<ReceivedCard>();
		readonly Thread _thread;

		TrelloServer(int port, TextWriter log)
		{
			_log = log;
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			_thread = new Thread(AcceptLoop) { IsBackground = true, Name = "Trello replacement" };
			_thread.Start();
		}

		/// <summary>Starts listening on 127.0.0.1 at the port (0: a free one); each card received is printed to log when given.</summary>
		public static TrelloServer Start(int port, TextWriter log = null)
		{
			return new TrelloServer(port, log);
		}

		public int Port
		{
			get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
		}

		/// <summary>The API's base address, the part before "/cards".</summary>
		public string ApiAddress
		{
			get { return "http://127.0.0.1:" + Port + "/1"; }
		}

		/// <summary>The cards received so far, oldest first.</summary>
		public ReceivedCard[] Cards
		{
			get { lock (_cards) { return _cards.ToArray(); } }
		}

		/// <summary>Waits (real time) until at least count cards have arrived; false on time-out.</summary>
		public bool WaitForCards(int count, TimeSpan timeout)
		{
			lock (_cards)
			{
				DateTime end = DateTime.UtcNow + timeout;
				while (_cards.Count < count)
				{
					TimeSpan left = end - DateTime.UtcNow;
					if (left <= TimeSpan.Zero || !Monitor.Wait(_cards, left))
					{
						return _cards.Count >= count;
					}
				}
				return true;
			}
		}

		public void Dispose()
		{
			_listener.Stop();
		}

		void AcceptLoop()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = _listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return; // stopped
				}
				using (client)
				{
					try
					{
						Serve(client.GetStream());
					}
					catch (IOException)
					{
					}
				}
			}
		}

		/// <summary>Reads one request and answers it; the connection closes after each answer.</summary>
		void Serve(NetworkStream stream)
		{
			string head = ReadHead(stream);
			string[] lines = head.Split("\r\n");
			string[] request = lines[0].Split(' ');
			int length = 0;
			foreach (string line in lines)
			{
				int colon = line.IndexOf(':');
				if (colon > 0 && line.Substring(0, colon).Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
				{
					length = int.Parse(line.Substring(colon + 1).Trim());
				}
			}
			byte[] body = new byte[length];
			for (int read = 0; read < length;)
			{
				int n = stream.Read(body, read, length - read);
				if (n == 0)
				{
					throw new IOException("connection closed mid-body");
				}
				read += n;
			}

			string path = request.Length > 1 ? request[1].Split('?')[0] : "";
			if (request[0] != "POST" || path != "/1/cards")
			{
				Answer(stream, 404, "{\"message\":\"not found\"}");
				return;
			}

			ReceivedCard card;
			try
			{
				card = ReadCard(Encoding.UTF8.GetString(body));
			}
			catch (JsonException)
			{
				Answer(stream, 400, "{\"message\":\"invalid JSON\"}");
				return;
			}
			lock (_cards)
			{
				card.Id = (_cards.Count + 1).ToString("x24");
				_cards.Add(card);
				Monitor.PulseAll(_cards);
			}
			if (_log != null)
			{
				_log.WriteLine("[trello] card " + card.Id + " received for list \"" + card.IdList + "\": " + card.Name);
				_log.WriteLine("[trello]   " + (card.Desc ?? "").TrimEnd().Replace("\n", "\n[trello]   "));
			}
			Answer(stream, 200, JsonSerializer.Serialize(new Dictionary<string, string>
			{
				{ "id", card.Id }, { "name", card.Name }, { "desc", card.Desc }, { "idList", card.IdList },
			}));
		}

		static ReceivedCard ReadCard(string json)
		{
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				JsonElement root = document.RootElement;
				return new ReceivedCard
				{
					Name = Field(root, "name"),
					Desc = Field(root, "desc"),
					IdList = Field(root, "idList"),
					Due = Field(root, "due"),
					UrlSource = Field(root, "urlSource"),
				};
			}
		}

		static string Field(JsonElement root, string name)
		{
			JsonElement value;
			return root.ValueKind == JsonValueKind.Object && root.TryGetProperty(name, out value) ? value.ToString() : null;
		}

		static string ReadHead(NetworkStream stream)
		{
			var head = new StringBuilder();
			while (!head.ToString().EndsWith("\r\n\r\n"))
			{
				int b = stream.ReadByte();
				if (b < 0)
				{
					throw new IOException("connection closed mid-head");
				}
				head.Append((char)b);
			}
			return head.ToString().TrimEnd();
		}

		static void Answer(NetworkStream stream, int status, string json)
		{
			byte[] body = Encoding.UTF8.GetBytes(json);
			string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : status == 400 ? " Bad Request" : " Not Found") + "\r\n"
				+ "Content-Type: application/json; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
			byte[] headBytes = Encoding.ASCII.GetBytes(head);
			stream.Write(headBytes, 0, headBytes.Length);
			stream.Write(body, 0, body.Length);
		}
	}
}

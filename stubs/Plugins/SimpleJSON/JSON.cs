// Stand-in for SimpleJSON's JSON.Parse: a strict JSON text parser building the JSONNode tree (see JSONNode.cs).
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
	public static class JSON
	{
		/// <summary>Parses JSON text; throws FormatException on malformed text.</summary>
		public static JSONNode Parse(string text)
		{
			// Only strict JSON is read here: an unquoted key or value, or a comma just before a
			// closing bracket or brace, throws FormatException. SimpleJSON's own parser takes an
			// unquoted token as a value and skips the empty element after such a comma.
			var parser = new Parser(text ?? string.Empty);
			parser.SkipWhitespace();
			JSONNode node = parser.ParseValue();
			parser.SkipWhitespace();
			if (!parser.AtEnd)
			{
				throw parser.Error("unexpected text after the value");
			}
			return node;
		}

		private class Parser
		{
			private readonly string _text;
			private int _pos;

			public Parser(string text)
			{
				_text = text;
			}

			public bool AtEnd { get { return _pos >= _text.Length; } }

			public FormatException Error(string what)
			{
				return new FormatException("JSON parse error at " + _pos + ": " + what);
			}

			public void SkipWhitespace()
			{
				while (!AtEnd && char.IsWhiteSpace(_text[_pos]))
				{
					_pos++;
				}
			}

			private char Peek()
			{
				if (AtEnd)
				{
					throw Error("unexpected end of text");
				}
				return _text[_pos];
			}

			private void Expect(char c)
			{
				if (Peek() != c)
				{
					throw Error("expected '" + c + "'");
				}
				_pos++;
			}

			public JSONNode ParseValue()
			{
				char c = Peek();
				switch (c)
				{
					case '{': return ParseObject();
					case '[': return ParseArray();
					case '"': return new JSONString(ParseString());
					case 't': ExpectWord("true"); return new JSONBool(true);
					case 'f': ExpectWord("false"); return new JSONBool(false);
					case 'n': ExpectWord("null"); return new JSONNull();
					default:
						if (c == '-' || (c >= '0' && c <= '9'))
						{
							return ParseNumber();
						}
						throw Error("unexpected character '" + c + "'");
				}
			}

			private void ExpectWord(string word)
			{
				if (string.CompareOrdinal(_text, _pos, word, 0, word.Length) != 0)
				{
					throw Error("expected " + word);
				}
				_pos += word.Length;
			}

			private JSONNode ParseObject()
			{
				var obj = new JSONObject();
				Expect('{');
				SkipWhitespace();
				if (Peek() == '}')
				{
					_pos++;
					return obj;
				}
				while (true)
				{
					SkipWhitespace();
					if (Peek() != '"')
					{
						throw Error("expected a quoted key");
					}
					string key = ParseString();
					SkipWhitespace();
					Expect(':');
					SkipWhitespace();
					obj.Add(key, ParseValue());
					SkipWhitespace();
					if (Peek() == ',')
					{
						_pos++;
						continue;
					}
					Expect('}');
					return obj;
				}
			}

			private JSONNode ParseArray()
			{
				var array = new JSONArray();
				Expect('[');
				SkipWhitespace();
				if (Peek() == ']')
				{
					_pos++;
					return array;
				}
				while (true)
				{
					SkipWhitespace();
					array.Add(ParseValue());
					SkipWhitespace();
					if (Peek() == ',')
					{
						_pos++;
						continue;
					}
					Expect(']');
					return array;
				}
			}

			private string ParseString()
			{
				Expect('"');
				var builder = new StringBuilder();
				while (true)
				{
					char c = Peek();
					_pos++;
					if (c == '"')
					{
						return builder.ToString();
					}
					if (c != '\\')
					{
						builder.Append(c);
						continue;
					}
					char escape = Peek();
					_pos++;
					switch (escape)
					{
						case '"': builder.Append('"'); break;
						case '\\': builder.Append('\\'); break;
						case '/': builder.Append('/'); break;
						case 'b': builder.Append('\b'); break;
						case 'f': builder.Append('\f'); break;
						case 'n': builder.Append('\n'); break;
						case 'r': builder.Append('\r'); break;
						case 't': builder.Append('\t'); break;
						case 'u':
							int code;
							if (_pos + 4 > _text.Length ||
								!int.TryParse(_text.Substring(_pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
							{
								throw Error("bad \\u escape");
							}
							builder.Append((char)code);
							_pos += 4;
							break;
						default:
							throw Error("bad escape '\\" + escape + "'");
					}
				}
			}

			private JSONNode ParseNumber()
			{
				int start = _pos;
				while (!AtEnd && "+-0123456789.eE".IndexOf(_text[_pos]) >= 0)
				{
					_pos++;
				}
				double value;
				if (!double.TryParse(_text.Substring(start, _pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					throw Error("bad number");
				}
				return new JSONNumber(value);
			}
		}
	}
}

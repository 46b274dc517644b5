// Stand-in for SimpleJSON: a JSON tree (object, array, string, number, bool, null) with text parse/print
// (JSON.Parse, ToString) and a binary SaveToStream/Deserialize pair for the save file.
//
// Reading a key or index that is not there gives a placeholder node: it reads as empty ("" / 0 / false, Count 0,
// == null is true) and, once something is assigned through it (a value, AsInt = ..., a child, Add), it attaches
// itself to its parent as an object (string key) or array (int index), creating missing parents on the way, so
// node["a"]["b"][0]["c"] = "x" on an empty object builds {"a":{"b":[{"c":"x"}]}}. An array index past the end
// appends.
//
// Binary format (SaveToStream / Deserialize), BinaryWriter encoding (little-endian, UTF-8, length-prefixed strings):
//   node   := tag:byte payload
//   tag 1 array  : int32 count, then count nodes
//   tag 2 object : int32 count, then count × (string key, node)
//   tag 3 string : string
//   tag 4 number : double
//   tag 5 bool   : byte (0 = false, 1 = true)
//   tag 6 null   : nothing
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SimpleJSON
{
	public enum JSONNodeType : byte
	{
		Array = 1,
		Object = 2,
		String = 3,
		Number = 4,
		Bool = 5,
		Null = 6
	}

	public abstract class JSONNode
	{
		public abstract JSONNodeType Tag { get; }

		public virtual JSONNode this[string key]
		{
			get { return new JSONLazyCreator(this, key); }
			set { }
		}

		public virtual JSONNode this[int index]
		{
			get { return new JSONLazyCreator(this, index); }
			set { }
		}

		/// <summary>The node's value as text ("" for objects, arrays, null and missing nodes).</summary>
		public virtual string Value
		{
			get { return string.Empty; }
			set { }
		}

		public virtual int Count { get { return 0; } }

		public virtual IEnumerable<JSONNode> Children { get { yield break; } }

		public virtual void Add(string key, JSONNode item) { }

		public void Add(JSONNode item)
		{
			Add(null, item);
		}

		public virtual double AsDouble
		{
			get
			{
				double result;
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0.0;
			}
			set { Value = value.ToString("R", CultureInfo.InvariantCulture); }
		}

		public virtual int AsInt
		{
			get { return (int)AsDouble; }
			set { AsDouble = value; }
		}

		public virtual float AsFloat
		{
			get { return (float)AsDouble; }
			set { AsDouble = value; }
		}

		/// <summary>"true"/"false" in any case, else a non-zero number.</summary>
		public virtual bool AsBool
		{
			get
			{
				bool result;
				// Text that is neither true nor false falls back to the number here, so "yes"
				// reads false: bool.TryParse fails, AsDouble gives 0.0, and 0.0 != 0.0 is false.
				// SimpleJSON's own AsBool gives true for any non-empty text.
				return bool.TryParse(Value, out result) ? result : AsDouble != 0.0;
			}
			set { Value = value ? "true" : "false"; }
		}

		/// <summary>Compact JSON text.</summary>
		public override string ToString()
		{
			var builder = new StringBuilder();
			WriteText(builder);
			return builder.ToString();
		}

		internal abstract void WriteText(StringBuilder builder);

		internal abstract void WriteBinary(BinaryWriter writer);

		/// <summary>Writes the tree in the binary format described at the top of this file.</summary>
		public void SaveToStream(Stream stream)
		{
			using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
			{
				WriteBinary(writer);
				writer.Flush();
			}
		}

		/// <summary>Reads a tree written by SaveToStream.</summary>
		public static JSONNode Deserialize(BinaryReader reader)
		{
			var tag = (JSONNodeType)reader.ReadByte();
			switch (tag)
			{
				case JSONNodeType.Array:
				{
					var array = new JSONArray();
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						array.Add(Deserialize(reader));
					}
					return array;
				}
				case JSONNodeType.Object:
				{
					var obj = new JSONObject();
					int count = reader.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						string key = reader.ReadString();
						obj.Add(key, Deserialize(reader));
					}
					return obj;
				}
				case JSONNodeType.String:
					return new JSONString(reader.ReadString());
				case JSONNodeType.Number:
					return new JSONNumber(reader.ReadDouble());
				case JSONNodeType.Bool:
					return new JSONBool(reader.ReadByte() != 0);
				case JSONNodeType.Null:
					return new JSONNull();
				default:
					throw new FormatException("Not a SimpleJSON binary node (tag " + (int)tag + ")");
			}
		}

		public static implicit operator JSONNode(string value)
		{
			return value == null ? (JSONNode)new JSONNull() : new JSONString(value);
		}

		public static implicit operator string(JSONNode node)
		{
			// This tests by reference, so a missing key or a JSON null converts to "" (their
			// Value). SimpleJSON's conversion tests with its own == operator and gives null for
			// both.
			return ReferenceEquals(node, null) ? null : node.Value;
		}

		/// <summary>A missing (placeholder) node and a JSON null compare equal to null.</summary>
		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			return IsNullLike(a) && IsNullLike(b);
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return this == obj;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		private static bool IsNullLike(object o)
		{
			var lazy = o as JSONLazyCreator;
			return o is null || o is JSONNull || (!(lazy is null) && lazy.IsMissing);
		}

		internal static void WriteQuoted(StringBuilder builder, string text)
		{
			builder.Append('"');
			foreach (char c in text)
			{
				switch (c)
				{
					case '"': builder.Append("\\\""); break;
					case '\\': builder.Append("\\\\"); break;
					case '\n': builder.Append("\\n"); break;
					case '\r': builder.Append("\\r"); break;
					case '\t': builder.Append("\\t"); break;
					case '\b': builder.Append("\\b"); break;
					case '\f': builder.Append("\\f"); break;
					default:
						if (c < ' ')
						{
							builder.Append("\\u").Append(((int)c).ToString("x4"));
						}
						else
						{
							builder.Append(c);
						}
						break;
				}
			}
			builder.Append('"');
		}
	}

	public class JSONArray : JSONNode
	{
		private readonly List<JSONNode> _items = new List<JSONNode>();

		public override JSONNodeType Tag { get { return JSONNodeType.Array; } }

		public override JSONNode this[int index]
		{
			get { return index >= 0 && index < _items.Count ? _items[index] : new JSONLazyCreator(this, index); }
			set
			{
				if (ReferenceEquals(value, null))
				{
					value = new JSONNull();
				}
				if (index >= 0 && index < _items.Count)
				{
					_items[index] = value;
				}
				else
				{
					_items.Add(value);
				}
			}
		}

		public override JSONNode this[string key]
		{
			get { return new JSONLazyCreator(this, key); }
			set { Add(key, value); }
		}

		public override int Count { get { return _items.Count; } }

		/// <summary>
		/// This returns a copy of the list, so the array may be changed while its children are
		/// enumerated. SimpleJSON yields from the live list, where such a change throws.
		/// </summary>
		public override IEnumerable<JSONNode> Children { get { return _items.ToArray(); } }

		public override void Add(string key, JSONNode item)
		{
			_items.Add(ReferenceEquals(item, null) ? new JSONNull() : item);
		}

		internal override void WriteText(StringBuilder builder)
		{
			builder.Append('[');
			for (int i = 0; i < _items.Count; i++)
			{
				if (i > 0)
				{
					builder.Append(',');
				}
				_items[i].WriteText(builder);
			}
			builder.Append(']');
		}

		internal override void WriteBinary(BinaryWriter writer)
		{
			writer.Write((byte)Tag);
			writer.Write(_items.Count);
			foreach (JSONNode item in _items)
			{
				item.WriteBinary(writer);
			}
		}
	}

	public class JSONObject : JSONNode
	{
		private readonly Dictionary<string, JSONNode> _items = new Dictionary<string, JSONNode>();
		private readonly List<string> _order = new List<string>();

		public override JSONNodeType Tag { get { return JSONNodeType.Object; } }

		public override JSONNode this[string key]
		{
			get
			{
				JSONNode node;
				return key != null && _items.TryGetValue(key, out node) ? node : new JSONLazyCreator(this, key);
			}
			set { Add(key, value); }
		}

		/// <summary>The index-th member in insertion order; assigning past the end adds a member.</summary>
		public override JSONNode this[int index]
		{
			// A position past the end gives a placeholder here, which compares equal to null.
			// SimpleJSON's JSONObject returns null itself, so a member call on the result throws
			// there but not here.
			get { return index >= 0 && index < _order.Count ? _items[_order[index]] : new JSONLazyCreator(this, index); }
			set
			{
				if (index >= 0 && index < _order.Count)
				{
					_items[_order[index]] = ReferenceEquals(value, null) ? new JSONNull() : value;
				}
				else
				{
					// Assigning past the end adds a member under a generated key here;
					// SimpleJSON's JSONObject ignores an out-of-range assignment.
					Add(null, value);
				}
			}
		}

		public override int Count { get { return _order.Count; } }

		public override IEnumerable<JSONNode> Children
		{
			get
			{
				var children = new JSONNode[_order.Count];
				for (int i = 0; i < children.Length; i++)
				{
					children[i] = _items[_order[i]];
				}
				return children;
			}
		}

		/// <summary>Adds or replaces the member; a null key gets a fresh unique one.</summary>
		public override void Add(string key, JSONNode item)
		{
			if (ReferenceEquals(item, null))
			{
				item = new JSONNull();
			}
			if (key == null)
			{
				// A null key becomes the first unused number at or above Count. With members "a"
				// and "2", the search starts at 2, finds "2" taken and uses "3". SimpleJSON uses
				// the text of a new GUID as the key instead.
				int n = _order.Count;
				while (_items.ContainsKey(n.ToString(CultureInfo.InvariantCulture)))
				{
					n++;
				}
				key = n.ToString(CultureInfo.InvariantCulture);
			}
			if (!_items.ContainsKey(key))
			{
				_order.Add(key);
			}
			_items[key] = item;
		}

		internal override void WriteText(StringBuilder builder)
		{
			builder.Append('{');
			for (int i = 0; i < _order.Count; i++)
			{
				if (i > 0)
				{
					builder.Append(',');
				}
				WriteQuoted(builder, _order[i]);
				builder.Append(':');
				_items[_order[i]].WriteText(builder);
			}
			builder.Append('}');
		}

		internal override void WriteBinary(BinaryWriter writer)
		{
			writer.Write((byte)Tag);
			writer.Write(_order.Count);
			foreach (string key in _order)
			{
				writer.Write(key);
				_items[key].WriteBinary(writer);
			}
		}
	}

	public class JSONString : JSONNode
	{
		private string _value;

		public JSONString(string value)
		{
			_value = value ?? string.Empty;
		}

		public override JSONNodeType Tag { get { return JSONNodeType.String; } }

		public override string Value
		{
			get { return _value; }
			set { _value = value ?? string.Empty; }
		}

		internal override void WriteText(StringBuilder builder)
		{
			WriteQuoted(builder, _value);
		}

		internal override void WriteBinary(BinaryWriter writer)
		{
			writer.Write((byte)Tag);
			writer.Write(_value);
		}
	}

	public class JSONNumber : JSONNode
	{
		private double _value;

		public JSONNumber(double value)
		{
			_value = value;
		}

		public override JSONNodeType Tag { get { return JSONNodeType.Number; } }

		public override string Value
		{
			get { return _value.ToString("R", CultureInfo.InvariantCulture); }
			set
			{
				double parsed;
				if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
				{
					_value = parsed;
				}
			}
		}

		public override double AsDouble
		{
			get { return _value; }
			set { _value = value; }
		}

		public override bool AsBool
		{
			get { return _value != 0.0; }
			set { _value = value ? 1.0 : 0.0; }
		}

		internal override void WriteText(StringBuilder builder)
		{
			builder.Append(Value);
		}

		internal override void WriteBinary(BinaryWriter writer)
		{
			writer.Write((byte)Tag);
			writer.Write(_value);
		}
	}

	public class JSONBool : JSONNode
	{
		private bool _value;

		public JSONBool(bool value)
		{
			_value = value;
		}

		public override JSONNodeType Tag { get { return JSONNodeType.Bool; } }

		public override string Value
		{
			get { return _value ? "true" : "false"; }
			set
			{
				bool parsed;
				if (bool.TryParse(value, out parsed))
				{
					_value = parsed;
				}
			}
		}

		public override bool AsBool
		{
			get { return _value; }
			set { _value = value; }
		}

		public override double AsDouble
		{
			get { return _value ? 1.0 : 0.0; }
			set { _value = value != 0.0; }
		}

		internal override void WriteText(StringBuilder builder)
		{
			builder.Append(Value);
		}

		internal override void WriteBinary(BinaryWriter writer)
		{
			writer.Write((byte)Tag);
			writer.Write((byte)(_value ? 1 : 0));
		}
	}

	/// <summary>
	/// Value reads "" here, as for a missing node, where SimpleJSON's JSONNull reads "null"; AsBool
	/// and AsDouble still give false and 0.
	/// </summary>
	public class JSONNull : JSONNode
	{
		public override JSONNodeType Tag { get { return JSONNodeType.Null; } }

		internal override void WriteText(StringBuilder builder)
		{
			builder.Append("null");
		}

		internal override void WriteBinary(BinaryWriter writer)
		{
			writer.Write((byte)JSONNodeType.Null);
		}
	}

	/// <summary>
	/// The placeholder for a missing key or index: empty when read, attached to its parent (which it may create
	/// first) when something is assigned through it; once attached it forwards everything to the attached node.
	/// </summary>
	internal class JSONLazyCreator : JSONNode
	{
		private readonly JSONNode _parent;
		private readonly string _key;
		private readonly int _index;
		private JSONNode _attached;

		public JSONLazyCreator(JSONNode parent, string key)
		{
			_parent = parent;
			_key = key;
			_index = -1;
		}

		public JSONLazyCreator(JSONNode parent, int index)
		{
			_parent = parent;
			_index = index;
		}

		/// <summary>True until something was assigned through this placeholder.</summary>
		internal bool IsMissing { get { return _attached is null || _attached is JSONNull; } }

		public override JSONNodeType Tag { get { return !(_attached is null) ? _attached.Tag : JSONNodeType.Null; } }

		private T Attach<T>(T node) where T : JSONNode
		{
			if (_key != null)
			{
				_parent[_key] = node;
			}
			else
			{
				_parent[_index] = node;
			}
			_attached = node;
			return node;
		}

		public override JSONNode this[string key]
		{
			get { return !(_attached is null) ? _attached[key] : new JSONLazyCreator(this, key); }
			set
			{
				if (!(_attached is null))
				{
					_attached[key] = value;
				}
				else
				{
					Attach(new JSONObject()).Add(key, value);
				}
			}
		}

		public override JSONNode this[int index]
		{
			get { return !(_attached is null) ? _attached[index] : new JSONLazyCreator(this, index); }
			set
			{
				if (!(_attached is null))
				{
					_attached[index] = value;
				}
				else
				{
					Attach(new JSONArray()).Add(value);
				}
			}
		}

		public override string Value
		{
			get { return !(_attached is null) ? _attached.Value : string.Empty; }
			set
			{
				if (!(_attached is null))
				{
					_attached.Value = value;
				}
				else
				{
					Attach(new JSONString(value));
				}
			}
		}

		public override int Count { get { return !(_attached is null) ? _attached.Count : 0; } }

		public override IEnumerable<JSONNode> Children { get { return !(_attached is null) ? _attached.Children : new JSONNode[0]; } }

		public override void Add(string key, JSONNode item)
		{
			if (!(_attached is null))
			{
				_attached.Add(key, item);
			}
			else if (key == null)
			{
				Attach(new JSONArray()).Add(item);
			}
			else
			{
				Attach(new JSONObject()).Add(key, item);
			}
		}

		public override double AsDouble
		{
			get { return !(_attached is null) ? _attached.AsDouble : 0.0; }
			set
			{
				if (!(_attached is null))
				{
					_attached.AsDouble = value;
				}
				else
				{
					Attach(new JSONNumber(value));
				}
			}
		}

		public override int AsInt
		{
			get { return !(_attached is null) ? _attached.AsInt : 0; }
			set
			{
				if (!(_attached is null))
				{
					_attached.AsInt = value;
				}
				else
				{
					Attach(new JSONNumber(value));
				}
			}
		}

		public override float AsFloat
		{
			get { return !(_attached is null) ? _attached.AsFloat : 0f; }
			set
			{
				if (!(_attached is null))
				{
					_attached.AsFloat = value;
				}
				else
				{
					Attach(new JSONNumber(value));
				}
			}
		}

		public override bool AsBool
		{
			get { return !(_attached is null) && _attached.AsBool; }
			set
			{
				if (!(_attached is null))
				{
					_attached.AsBool = value;
				}
				else
				{
					Attach(new JSONBool(value));
				}
			}
		}

		internal override void WriteText(StringBuilder builder)
		{
			if (!(_attached is null))
			{
				_attached.WriteText(builder);
			}
			else
			{
				builder.Append("null");
			}
		}

		internal override void WriteBinary(BinaryWriter writer)
		{
			if (!(_attached is null))
			{
				_attached.WriteBinary(writer);
			}
			else
			{
				writer.Write((byte)JSONNodeType.Null);
			}
		}
	}
}

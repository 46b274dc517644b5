// Stand-in for UnityEngine.Material, MaterialPropertyBlock and Shader: materials and blocks hold
// the property values set on them (by name, or by the id Shader.PropertyToID gives); no shader
// is compiled and nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Named property values shared by Material and MaterialPropertyBlock.</summary>
	internal class ShaderProperties
	{
		internal readonly ValueTable<string, object> values = new ValueTable<string, object>();

		internal T Get<T>(string name, T fallback)
		{
			object value;
			return values.TryGetValue(name, out value) && value is T ? (T)value : fallback;
		}

		internal void CopyTo(ShaderProperties other) => values.CopyTo(other.values);
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_found = new Dictionary<string, Shader>();
		private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
		private static readonly List<string> s_names = new List<string>();
		private static readonly ShaderProperties s_globals = new ShaderProperties();

		/// <summary>The shader of that name (one object per name; any name is found).</summary>
		public static Shader Find(string name)
		{
			Shader shader;
			if (!s_found.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader { name = name };
				s_found[name] = shader;
			}
			return shader;
		}

		/// <summary>A stable id for a property name, the same for the whole run.</summary>
		public static int PropertyToID(string name)
		{
			int id;
			if (!s_ids.TryGetValue(name, out id))
			{
				id = s_names.Count;
				s_ids[name] = id;
				s_names.Add(name);
			}
			return id;
		}

		/// <summary>Forgets the global values (for EngineLoop.Reset); property ids stay as they are.</summary>
		internal static void ResetInternal() { s_globals.values.Clear(); }

		internal static string IDToName(int id) => id >= 0 && id < s_names.Count ? s_names[id] : "";

		public static void SetGlobalFloat(string name, float value) { s_globals.values[name] = value; }
		public static void SetGlobalColor(string name, Color value) { s_globals.values[name] = value; }
		public static void SetGlobalVector(string name, Vector4 value) { s_globals.values[name] = value; }
		public static void SetGlobalVector(int nameID, Vector4 value) { SetGlobalVector(IDToName(nameID), value); }
		public static void SetGlobalTexture(string name, Texture value) { s_globals.values[name] = value; }
		public static void SetGlobalTexture(int nameID, Texture value) { SetGlobalTexture(IDToName(nameID), value); }
	}

	public class Material : Object
	{
		private readonly ShaderProperties _properties = new ShaderProperties();
		private readonly List<string> _keywords = new List<string>();

		public Shader shader;
		public int renderQueue = -1;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		/// <summary>A copy of another material: its shader and every property value.</summary>
		public Material(Material source)
		{
			if (source == null)
				return;
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			source._properties.CopyTo(_properties);
			_keywords.AddRange(source._keywords);
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		/// <summary>Whether this material holds a value for the property (set on it, or copied with it).</summary>
		public bool HasProperty(string name) => _properties.values.ContainsKey(name);

		public void SetColor(string name, Color value) { _properties.values[name] = value; }
		public Color GetColor(string name) => _properties.Get(name, default(Color));
		public void SetFloat(string name, float value) { _properties.values[name] = value; }
		public float GetFloat(string name) => _properties.Get(name, 0f);
		public void SetInt(string name, int value) { _properties.values[name] = (float)value; }
		public void SetVector(string name, Vector4 value) { _properties.values[name] = value; }
		public void SetVectorArray(string name, Vector4[] values) { _properties.values[name] = values != null ? (Vector4[])values.Clone() : new Vector4[0]; }
		public void SetTexture(string name, Texture value) { _properties.values[name] = value; }
		public Texture GetTexture(string name) => _properties.Get<Texture>(name, null);
		public void SetTextureOffset(string name, Vector2 value) { _properties.values[name + "_ST.offset"] = value; }
		public Vector2 GetTextureOffset(string name) => _properties.Get(name + "_ST.offset", Vector2.zero);
	}

	/// <summary>Per-renderer property overrides.</summary>
	public class MaterialPropertyBlock
	{
		internal readonly ShaderProperties properties = new ShaderProperties();

		public void Clear() { properties.values.Clear(); }
		public void SetColor(string name, Color value) { properties.values[name] = value; }
		public void SetVector(string name, Vector4 value) { properties.values[name] = value; }
	}
}

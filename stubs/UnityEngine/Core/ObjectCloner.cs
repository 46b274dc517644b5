// Stand-in for the copying part of UnityEngine.Object.Instantiate: clones a GameObject hierarchy (or a plain asset
// object), copying component fields the way Unity serialization would and pointing references that lead inside the
// cloned hierarchy at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		const int MaxDepth = 10;
		const BindingFlags DeclaredInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		sealed class RefComparer : IEqualityComparer<Object>
		{
			public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
			public int GetHashCode(Object o) { return RuntimeHelpers.GetHashCode(o); }
		}

		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		public static Object Clone(Object original, Transform parent, bool worldStays, bool hasPose, Vector3 position, Quaternion rotation)
		{
			if (!Object.IsAlive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject;
			if ((object)source == null && original is Component comp) source = comp.gameObject;
			if ((object)source == null) return CloneAsset(original);

			var map = new Dictionary<Object, Object>(new RefComparer());
			GameObject root;
			EngineLoop.BeginDeferAwake();
			try
			{
				root = CloneTree(source, map);
				foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
				{
					if (pair.Key is Component src && !(src is Transform))
						CopyComponent(src, (Component)pair.Value, map);
				}
				root.m_Name = source.name + "(Clone)";
				Transform t = root.transform, st = source.transform;
				if (hasPose)
				{
					if ((object)parent != null) t.SetParent(parent, false);
					t.position = position;
					t.rotation = rotation;
				}
				else if ((object)parent != null)
				{
					if (worldStays)
					{
						t.position = st.position;
						t.rotation = st.rotation;
					}
					t.SetParent(parent, worldStays);
				}
				else
				{
					t.position = st.position;
					t.rotation = st.rotation;
				}
			}
			finally
			{
				EngineLoop.EndDeferAwake();
			}
			return original is GameObject ? root : map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, src.transform.GetType());
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.m_Tag = src.m_Tag;
			go.layer = src.layer;
			go.isStatic = src.isStatic;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.CopyLocalsFrom(src.transform);
			foreach (Component c in src.m_Components.ToArray())
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component copy = EngineLoop.AddComponentInternal(go, c.GetType(), false);
				if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
				map[c] = copy;
			}
			foreach (Transform child in src.transform.m_Children.ToArray())
			{
				GameObject childCopy = CloneTree(child.gameObject, map);
				childCopy.transform.AttachTo(go.transform);
			}
			return go;
		}

		static Object CloneAsset(Object original)
		{
			Type type = original.GetType();
			var copy = (Object)CreateInstance(type);
			if (copy.m_InstanceID == 0) copy.AssignNewInstanceID();
			CopyFields(original, copy, type, typeof(Object), null, 0);
			copy.m_Name = original.name + "(Clone)";
			copy.hideFlags = original.hideFlags;
			if (copy is ScriptableObject so) so.SendCreateMessages();
			return copy;
		}

		static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
		{
			Type stop = src is MonoBehaviour ? typeof(MonoBehaviour) : src is Behaviour ? typeof(Behaviour) : typeof(Component);
			CopyFields(src, dst, src.GetType(), stop, map, 0);
		}

		static void CopyFields(object src, object dst, Type type, Type stopAt, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = type; t != null && t != stopAt && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				foreach (FieldInfo f in GetCopiedFields(t))
					f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
			}
		}

		static FieldInfo[] GetCopiedFields(Type t)
		{
			lock (s_Fields)
			{
				if (s_Fields.TryGetValue(t, out FieldInfo[] cached)) return cached;
				var list = new List<FieldInfo>();
				foreach (FieldInfo f in t.GetFields(DeclaredInstance))
					if (ShouldCopy(f)) list.Add(f);
				return s_Fields[t] = list.ToArray();
			}
		}

		static bool IsGameAssembly(Assembly asm) { return asm.GetName().Name == "Assembly-CSharp"; }

		/// <summary>
		/// Game scripts: only what Unity serializes (public or [SerializeField], of a serializable type). Stand-ins
		/// (engine and plug-ins) are native state in Unity, so all their fields are copied. Delegates never are.
		/// Serializable class values are copied deeply; other reference values are shared.
		/// </summary>
		static bool ShouldCopy(FieldInfo f)
		{
			if (f.IsStatic || f.IsLiteral || f.IsNotSerialized) return false;
			if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			// Every field of a type outside the assembly named Assembly-CSharp is copied, whatever
			// its visibility or attributes, while Unity applies its serialization rules to game
			// scripts in any script assembly.
			if (!IsGameAssembly(f.DeclaringType.Assembly)) return true;
			if (f.IsInitOnly) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
			return IsSerializable(f.FieldType, true);
		}

		static bool IsSerializable(Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
			if (t.Assembly == typeof(object).Assembly || t.IsInterface || t.IsAbstract) return false;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) return false;
			if (typeof(Delegate).IsAssignableFrom(t) || typeof(YieldInstruction).IsAssignableFrom(t)) return false;
			return t.IsSerializable || t.Assembly == typeof(Object).Assembly;
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			// A null stays null in the clone, while Unity's serializer gives a null field of a
			// serializable class, array or list a new instance or an empty collection instead.
			if (value == null) return null;
			if (value is Object uo)
				return map != null && map.TryGetValue(uo, out Object mapped) ? mapped : uo;
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || value is Delegate) return value;
			// Past ten levels of nesting the original value is shared with the clone, unlike
			// Unity, which stops serializing at its depth limit and so leaves deeper fields out of
			// the copy.
			if (depth >= MaxDepth) return value;
			if (value is Array array)
			{
				Type element = t.GetElementType();
				if (array.Rank != 1 || IsPlainData(element) || element == typeof(string))
					return array.Clone();
				Array copy = Array.CreateInstance(element, array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var source = (IList)value;
				var copy = (IList)Activator.CreateInstance(t, source.Count);
				if (typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0])) return copy;
				foreach (object item in source) copy.Add(CopyValue(item, map, depth + 1));
				return copy;
			}
			if (t.Assembly == typeof(object).Assembly) return value;
			if (t.IsValueType)
			{
				if (IsPlainData(t)) return value;
				// The boxed value is already a copy; only reference fields inside it need copying.
				CopyFields(value, value, t, typeof(ValueType), map, depth + 1);
				return value;
			}
			if (value is YieldInstruction || value is IEnumerator) return value;
			if (!t.IsSerializable && t.Assembly != typeof(Object).Assembly) return value;
			object instance = CreateInstance(t);
			CopyFields(value, instance, t, typeof(object), map, depth + 1);
			return instance;
		}

		static readonly Dictionary<Type, bool> s_PlainData = new Dictionary<Type, bool>();

		/// <summary>Primitives, enums and structs made only of those: a plain assignment copies them fully.</summary>
		static bool IsPlainData(Type t)
		{
			if (t.IsPrimitive || t.IsEnum) return true;
			if (!t.IsValueType) return false;
			lock (s_PlainData)
			{
				if (s_PlainData.TryGetValue(t, out bool plain)) return plain;
				s_PlainData[t] = true;
				plain = true;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (f.FieldType != t && !IsPlainData(f.FieldType)) { plain = false; break; }
				return s_PlainData[t] = plain;
			}
		}

		internal static object CreateInstance(Type t)
		{
			if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			return FormatterServices.GetUninitializedObject(t);
		}
	}
}

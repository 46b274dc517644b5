// The host's stand-in for scene deserialization: what Unity's serializer guarantees for a scene object's fields
// (serializable classes, arrays, lists and strings are never null) and blank placeholders for the art, audio and
// prefabs a scene would reference. The host sets the fields that carry meaning explicitly; the rest is blank.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
	public static class SceneFiller
	{
		/// <summary>Length given to a serialized array or list the scene would have filled.</summary>
		public const int DefaultLength = 4;
		const int MaxDepth = 3;

		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>Creates a GameObject under the parent (or at the root), switched off when asked so it wakes only once shown.</summary>
		public static GameObject Child(GameObject parent, string name, bool active = true)
		{
			var go = new GameObject(name);
			if (parent)
			{
				go.transform.SetParent(parent.transform, false);
			}
			if (!active)
			{
				go.SetActive(false);
			}
			return go;
		}

		/// <summary>A UI object: a child on a RectTransform.</summary>
		public static GameObject Ui(GameObject parent, string name)
		{
			GameObject go = Child(parent, name);
			go.AddComponent<RectTransform>();
			return go;
		}

		/// <summary>Drops the blank placeholders made for the fields a setup sets itself.</summary>
		public static void DestroyChildren(GameObject go)
		{
			for (int i = go.transform.childCount - 1; i >= 0; i--)
			{
				Object.DestroyImmediate(go.transform.GetChild(i).gameObject);
			}
		}

		/// <summary>Adds a component of type T, fills its serialized fields and runs the setup hooks for its type.</summary>
		public static T Add<T>(GameObject go, params (string field, object value)[] values) where T : Component
		{
			return (T)Add(go, typeof(T), values);
		}

		public static Component Add(GameObject go, Type type, params (string field, object value)[] values)
		{
			Component component = go.GetComponent(type);
			if (!component)
			{
				component = go.AddComponent(type);
			}
			foreach (var (field, value) in values)
			{
				Set(component, field, value);
			}
			Fill(component, go, 0);
			SetupHooks.SetUp(component);
			return component;
		}

		/// <summary>Sets a serialized field (private ones included, in any base class).</summary>
		public static void Set(object target, string field, object value)
		{
			FieldInfo info = FindField(target.GetType(), field);
			if (info == null)
			{
				throw new ArgumentException(target.GetType().Name + " has no field " + field);
			}
			info.SetValue(target, value);
		}

		/// <summary>Gives an asset back the field values of a newly made one of its type.</summary>
		public static void ResetFields(ScriptableObject asset)
		{
			ScriptableObject fresh = ScriptableObject.CreateInstance(asset.GetType());
			for (Type t = asset.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(Fields))
				{
					if (!field.IsStatic)
					{
						field.SetValue(asset, field.GetValue(fresh));
					}
				}
			}
		}

		public static object Get(object target, string field)
		{
			return FindField(target.GetType(), field).GetValue(target);
		}

		static FieldInfo FindField(Type type, string field)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				FieldInfo info = t.GetField(field, Fields);
				if (info != null)
				{
					return info;
				}
			}
			return null;
		}

		static bool IsSerialized(FieldInfo field)
		{
			if (field.IsStatic || field.IsInitOnly || field.IsNotSerialized)
			{
				return false;
			}
			return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
		}

		/// <summary>Fills every null or empty serialized field of an object the way a saved scene would hold it.</summary>
		public static void Fill(object target, GameObject owner, int depth)
		{
			for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				if (t.Assembly == typeof(Object).Assembly)
				{
					break;
				}
				foreach (FieldInfo field in t.GetFields(Fields))
				{
					if (!IsSerialized(field))
					{
						continue;
					}
					object current = field.GetValue(target);
					object filled = FillValue(field.FieldType, current, owner, field.Name, depth);
					if (!ReferenceEquals(filled, current))
					{
						field.SetValue(target, filled);
					}
				}
			}
		}

		static object FillValue(Type type, object current, GameObject owner, string name, int depth)
		{
			if (type == typeof(string))
			{
				return current ?? "";
			}
			if (type.IsArray)
			{
				var array = current as Array;
				if (array != null && array.Length > 0)
				{
					return array;
				}
				Type element = type.GetElementType();
				if (!Fillable(element, depth))
				{
					return array ?? Array.CreateInstance(element, 0);
				}
				array = Array.CreateInstance(element, DefaultLength);
				for (int i = 0; i < DefaultLength; i++)
				{
					array.SetValue(FillValue(element, null, owner, name + i, depth), i);
				}
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = current as IList ?? (IList)Activator.CreateInstance(type);
				Type element = type.GetGenericArguments()[0];
				if (list.Count == 0 && Fillable(element, depth))
				{
					for (int i = 0; i < DefaultLength; i++)
					{
						list.Add(FillValue(element, null, owner, name + i, depth));
					}
				}
				return list;
			}
			if (type.IsValueType)
			{
				if (type == typeof(Color) && current != null && ((Color)current).a == 0f)
				{
					return Color.white;
				}
				return current ?? Activator.CreateInstance(type);
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (current is Object obj && obj)
				{
					return current;
				}
				return depth < MaxDepth ? Placeholder(type, owner, name, depth + 1) : null;
			}
			if (current != null)
			{
				if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && depth < MaxDepth)
				{
					Fill(current, owner, depth + 1);
				}
				return current;
			}
			if (type == typeof(AnimationCurve))
			{
				return new AnimationCurve();
			}
			if (type == typeof(Gradient))
			{
				return new Gradient();
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !type.IsInterface && depth < MaxDepth
				&& type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object value = Activator.CreateInstance(type, true);
				Fill(value, owner, depth + 1);
				return value;
			}
			return current;
		}

		static bool Fillable(Type element, int depth)
		{
			if (depth >= MaxDepth)
			{
				return false;
			}
			if (typeof(Object).IsAssignableFrom(element))
			{
				// Game behaviours in arrays are prefabs or scene links the host sets itself.
				return element.Assembly == typeof(Object).Assembly || element.Assembly.GetName().Name == "Plugins";
			}
			// An empty array or list of values (enums, numbers, strings) stays empty, as Unity leaves it.
			return false;
		}

		/// <summary>A blank stand-in for a referenced object: a child GameObject with the component, or an empty asset.</summary>
		static Object Placeholder(Type type, GameObject owner, string name, int depth)
		{
			if (type == typeof(GameObject))
			{
				return NewObject(owner, name);
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				if (type.Assembly != typeof(Object).Assembly && type.Assembly.GetName().Name != "Plugins")
				{
					// A link to one of the game's own behaviours: the host sets it where the code needs one.
					return null;
				}
				Type concrete = Concrete(type);
				if (concrete == null)
				{
					return null;
				}
				GameObject go = NewObject(owner, name);
				if (concrete == typeof(Transform))
				{
					return go.transform;
				}
				Component component = go.AddComponent(concrete);
				if (component is UnityEngine.UI.Selectable)
				{
					// A button in a scene carries its label.
					Child(go, "Text").AddComponent<TMPro.TextMeshProUGUI>();
				}
				return component;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				if (type.IsAbstract)
				{
					return null;
				}
				ScriptableObject asset = ScriptableObject.CreateInstance(type);
				asset.name = name;
				Fill(asset, owner, depth);
				return asset;
			}
			if (type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
			{
				return null;
			}
			var blank = (Object)Activator.CreateInstance(type, true);
			blank.name = name;
			return blank;
		}

		/// <summary>A child of the owner; an asset's references (no owner) are blank prefabs, outside every scene.</summary>
		static GameObject NewObject(GameObject owner, string name)
		{
			return owner ? Child(owner, name) : GameObject.CreatePrefab(name);
		}

		static Type Concrete(Type type)
		{
			if (!type.IsAbstract)
			{
				return type;
			}
			if (type == typeof(Collider))
			{
				return typeof(BoxCollider);
			}
			if (type == typeof(Renderer))
			{
				return typeof(MeshRenderer);
			}
			if (type == typeof(UnityEngine.UI.Graphic) || type == typeof(UnityEngine.UI.MaskableGraphic))
			{
				return typeof(UnityEngine.UI.Image);
			}
			if (type == typeof(TMPro.TMP_Text))
			{
				return typeof(TMPro.TextMeshProUGUI);
			}
			return null;
		}
	}
}

using System;
using System.Collections.Generic;

/// <summary>
/// Registry of the enabled tags. Each TagBase registers itself while enabled (when a TagManager
/// exists), and GetTagList returns the tags of a class.
/// </summary>
public class TagManager : Singleton<TagManager>
{
	/// <summary>
	/// Registered tags by their exact class.
	/// </summary>
	private readonly Dictionary<Type, List<TagBase>> _typeToTagsMap = new Dictionary<Type, List<TagBase>>();

	/// <summary>
	/// A tag already registered is not added twice.
	/// </summary>
	public static void RegisterTag(TagBase tag)
	{
		TagManager tagManager = instance;
		if (!tagManager || !tag)
		{
			return;
		}

		List<TagBase> tags;
		if (!tagManager._typeToTagsMap.TryGetValue(tag.GetType(), out tags))
		{
			tags = new List<TagBase>();
			tagManager._typeToTagsMap.Add(tag.GetType(), tags);
		}

		if (!tags.Contains(tag))
		{
			tags.Add(tag);
		}
	}

	public static void DeregisterTag(TagBase tag)
	{
		TagManager tagManager = instance;
		if (!tagManager || ReferenceEquals(tag, null))
		{
			return;
		}

		List<TagBase> tags;
		if (tagManager._typeToTagsMap.TryGetValue(tag.GetType(), out tags))
		{
			tags.Remove(tag);
		}
	}

	/// <summary>
	/// A new list of the registered tags that are a T (subclasses included), in registration order
	/// per class. Empty when no TagManager exists. Callers may reorder the list freely.
	/// </summary>
	public static List<T> GetTagList<T>() where T : TagBase
	{
		List<T> result = new List<T>();
		TagManager tagManager = instance;
		if (!tagManager)
		{
			return result;
		}

		foreach (KeyValuePair<Type, List<TagBase>> kvp in tagManager._typeToTagsMap)
		{
			if (!typeof(T).IsAssignableFrom(kvp.Key))
			{
				continue;
			}

			List<TagBase> tags = kvp.Value;
			for (int i = 0; i < tags.Count; i++)
			{
				// Tags destroyed without being disabled first are skipped.
				if (tags[i])
				{
					result.Add((T)tags[i]);
				}
			}
		}

		return result;
	}
}

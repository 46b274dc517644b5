// Stand-in for UnityEngine.ScriptableObject: a data asset made with CreateInstance, which sends Awake and OnEnable
// (OnDisable and OnDestroy come when it is destroyed).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("Instance of " + type + " couldn't be created because it is not a ScriptableObject type.");
				return null;
			}
			var so = (ScriptableObject)ObjectCloner.CreateInstance(type);
			if (so.m_InstanceID == 0) so.AssignNewInstanceID();
			so.SendCreateMessages();
			return so;
		}

		internal void SendCreateMessages()
		{
			EngineLoop.SendSimple(this, "Awake");
			EngineLoop.SendSimple(this, "OnEnable");
		}
	}
}

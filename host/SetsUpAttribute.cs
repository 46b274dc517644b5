// How the host's per-part setup files hook into the scenes: a static method marked [SetsUp(typeof(X))] taking an X
// runs on every X the host places, after its fields are filled and before it wakes; a static method marked
// [RegistersScenes] runs when the host registers its scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Host
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class SetsUpAttribute : Attribute
	{
		public readonly Type Type;

		public SetsUpAttribute(Type type)
		{
			Type = type;
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RegistersScenesAttribute : Attribute
	{
	}

	public static class SetupHooks
	{
		static readonly MethodInfo[] _methods = typeof(SetupHooks).Assembly.GetTypes()
			.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			.Where(m => m.IsDefined(typeof(SetsUpAttribute)) || m.IsDefined(typeof(RegistersScenesAttribute)))
			.OrderBy(m => m.DeclaringType.Name).ThenBy(m => m.Name)
			.ToArray();

		/// <summary>Runs the setup methods for the component's type and its base types.</summary>
		public static void SetUp(object component)
		{
			foreach (MethodInfo method in _methods)
			{
				var attribute = method.GetCustomAttribute<SetsUpAttribute>();
				if (attribute != null && attribute.Type.IsInstanceOfType(component))
				{
					method.Invoke(null, new[] { component });
				}
			}
		}

		public static void RegisterScenes()
		{
			foreach (MethodInfo method in _methods.Where(m => m.IsDefined(typeof(RegistersScenesAttribute))))
			{
				method.Invoke(null, null);
			}
		}
	}
}

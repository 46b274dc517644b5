// Stand-in for the Tilde in-game console: runs a typed line ("name arg1 arg2 ...") against the commands added with
// AddCommands and the static methods marked [ConsoleCommand] in the loaded assemblies, and returns the output.
// No console window is drawn here; the host feeds it lines (RunCommand).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Tilde
{
	/// <summary>Marks a static method (no parameters, or string[] args) as a console command.</summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class ConsoleCommandAttribute : Attribute
	{
		public string Name { get; private set; }
		public string Docs { get; private set; }

		public ConsoleCommandAttribute(string name, string docs = "")
		{
			Name = name;
			Docs = docs;
		}
	}

	public class Console
	{
		/// <summary>A command added at run time: takes the arguments, returns output (null for none).</summary>
		public class CommandEntry
		{
			public Func<string[], string> Callback { get; private set; }

			public CommandEntry(Func<string[], string> callback)
			{
				Callback = callback;
			}
		}

		private static Console _instance;
		public static Console instance
		{
			get { return _instance ?? (_instance = new Console()); }
		}

		private readonly Dictionary<string, CommandEntry> _commands = new Dictionary<string, CommandEntry>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, MethodInfo> _attributeCommands;
		private int _scannedAssemblyCount = -1;

		/// <summary>Adds (or replaces) commands by name.</summary>
		public void AddCommands(Dictionary<string, CommandEntry> commands)
		{
			foreach (var kvp in commands)
			{
				_commands[kvp.Key] = kvp.Value;
			}
		}

		/// <summary>
		/// Host hook: runs one typed line and returns its output ("" when the command returns nothing,
		/// "Unknown command: x" for a name nobody declares, the exception text when the command throws).
		/// </summary>
		public string RunCommand(string line)
		{
			string[] words = (line ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				return string.Empty;
			}
			string name = words[0];
			string[] args = new string[words.Length - 1];
			Array.Copy(words, 1, args, 0, args.Length);
			try
			{
				CommandEntry entry;
				if (_commands.TryGetValue(name, out entry))
				{
					return entry.Callback(args) ?? string.Empty;
				}
				MethodInfo method;
				if (GetAttributeCommands().TryGetValue(name, out method))
				{
					object[] parameters = method.GetParameters().Length == 0 ? null : new object[] { args };
					object result = method.Invoke(null, parameters);
					return result as string ?? string.Empty;
				}
				return "Unknown command: " + name;
			}
			catch (Exception e)
			{
				Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				return "Error in " + name + ": " + cause.GetType().Name + ": " + cause.Message;
			}
		}

		/// <summary>[ConsoleCommand] methods by name; rescanned when more assemblies are loaded.</summary>
		private Dictionary<string, MethodInfo> GetAttributeCommands()
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			if (_attributeCommands != null && assemblies.Length == _scannedAssemblyCount)
			{
				return _attributeCommands;
			}
			var found = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
			foreach (Assembly assembly in assemblies)
			{
				if (!CanUseAttribute(assembly))
				{
					continue;
				}
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (Exception)
				{
					continue;
				}
				foreach (Type type in types)
				{
					foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!IsCallable(method))
						{
							continue;
						}
						foreach (ConsoleCommandAttribute attribute in method.GetCustomAttributes(typeof(ConsoleCommandAttribute), false))
						{
							found[attribute.Name] = method;
						}
					}
				}
			}
			_attributeCommands = found;
			_scannedAssemblyCount = assemblies.Length;
			return found;
		}

		/// <summary>Only this assembly and those referencing it can carry [ConsoleCommand].</summary>
		private static bool CanUseAttribute(Assembly assembly)
		{
			Assembly own = typeof(ConsoleCommandAttribute).Assembly;
			if (assembly == own)
			{
				return true;
			}
			string ownName = own.GetName().Name;
			foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
			{
				if (reference.Name == ownName)
				{
					return true;
				}
			}
			return false;
		}

		private static bool IsCallable(MethodInfo method)
		{
			if (method.ContainsGenericParameters || !method.IsDefined(typeof(ConsoleCommandAttribute), false))
			{
				return false;
			}
			ParameterInfo[] parameters = method.GetParameters();
			return parameters.Length == 0 || (parameters.Length == 1 && parameters[0].ParameterType == typeof(string[]));
		}
	}
}

// Stand-in for the Opencoding debug console's command handler system: finds the [CommandHandler]
// methods of registered objects and runs a typed command line with its arguments parsed to the
// parameter types. Lines come from the start's player loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Opencoding.CommandHandlerSystem
{
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandHandlerAttribute : Attribute
	{
	}

	public static class CommandHandlers
	{
		static readonly List<object> _handlers = new List<object>();

		public static void RegisterCommandHandlers(object handler)
		{
			if (!_handlers.Contains(handler))
				_handlers.Add(handler);
		}

		public static void UnregisterCommandHandlers(object handler)
		{
			_handlers.Remove(handler);
		}

		/// <summary>Runs a typed line "Name arg1 arg2 ..."; gives back what it returned, or why it did not run.</summary>
		public static string Execute(string line)
		{
			List<string> words = Split(line);
			if (words.Count == 0)
				return "";
			string name = words[0];
			bool known = false;
			foreach (object handler in _handlers.ToArray())
			{
				foreach (MethodInfo method in handler.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (!string.Equals(method.Name, name, StringComparison.OrdinalIgnoreCase) || method.GetCustomAttribute<CommandHandlerAttribute>() == null)
						continue;
					known = true;
					ParameterInfo[] parameters = method.GetParameters();
					if (parameters.Length != words.Count - 1)
						continue;
					object[] arguments = new object[parameters.Length];
					bool parsed = true;
					for (int i = 0; i < parameters.Length && parsed; i++)
						parsed = TryParse(words[i + 1], parameters[i].ParameterType, out arguments[i]);
					if (!parsed)
						continue;
					object result;
					try
					{
						result = method.Invoke(method.IsStatic ? null : handler, arguments);
					}
					catch (TargetInvocationException e)
					{
						UnityEngine.Debug.LogException(e.InnerException);
						return "failed: " + e.InnerException.Message;
					}
					return result != null ? result.ToString() : "ok";
				}
			}
			return known ? "wrong arguments for " + name : "unknown command: " + name;
		}

		static bool TryParse(string word, Type type, out object value)
		{
			value = null;
			try
			{
				if (type == typeof(string))
					value = word;
				else if (type.IsEnum)
					value = Enum.Parse(type, word, true);
				else
					value = Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
			{
				return false;
			}
		}

		// Words split at spaces; a word with spaces is written in double quotes.
		static List<string> Split(string line)
		{
			var words = new List<string>();
			int i = 0;
			while (i < line.Length)
			{
				if (char.IsWhiteSpace(line[i]))
				{
					i++;
					continue;
				}
				bool quoted = line[i] == '"';
				int start = quoted ? i + 1 : i;
				int stop = quoted ? line.IndexOf('"', start) : line.IndexOf(' ', start);
				if (stop < 0)
					stop = line.Length;
				words.Add(line.Substring(start, stop - start));
				i = stop + 1;
			}
			return words;
		}
	}
}

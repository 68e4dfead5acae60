using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenleZa.Quaralix.Launcher
{
	/// <summary>
	/// A command-line parameter. A name that ends with '=' takes the text after it; any other name is a
	/// switch, true when given.
	/// </summary>
	internal class Parameter
	{
		public Parameter(string name, object defaultValue)
		{
			Name = name;
			DefaultValue = defaultValue;
		}

		public object DefaultValue { get; }

		public string Help { get; set; }

		public string Name { get; }

		internal bool IsSwitch
		{
			get
			{
				return !Name.EndsWith("=", StringComparison.Ordinal);
			}
		}

		internal object Value { get; set; }
	}

	/// <summary>
	/// The parameters a program takes. Names are matched without regard to case; arguments that match
	/// no parameter are ignored.
	/// </summary>
	internal class Parameters
	{
		private readonly List<Parameter> _parameters = new List<Parameter>();

		public static Parameter CreateSwitch(string name, bool defaultValue, string help)
		{
			return new Parameter(name, defaultValue) { Help = help };
		}

		public void Add(Parameter parameter)
		{
			_parameters.Add(parameter);
		}

		public string GetHelpText()
		{
			int nameWidth = _parameters.Max(p => p.Name.Length);

			return string.Join(Environment.NewLine, _parameters.Select(p => "  " + p.Name.PadRight(nameWidth) + "  " + p.Help));
		}

		/// <summary>
		/// The given value, else the default; null for a name that was never added.
		/// </summary>
		public object GetValue(string name)
		{
			Parameter parameter = _parameters.FirstOrDefault(p => p.Name == name);

			return parameter?.Value ?? parameter?.DefaultValue;
		}

		public void Parse(string[] args)
		{
			foreach (string arg in args)
			{
				Parameter parameter = _parameters.FirstOrDefault(p => p.IsSwitch
					? string.Equals(arg, p.Name, StringComparison.OrdinalIgnoreCase)
					: arg.StartsWith(p.Name, StringComparison.OrdinalIgnoreCase));

				if (parameter != null)
				{
					parameter.Value = parameter.IsSwitch ? (object)true : arg.Substring(parameter.Name.Length);
				}
			}
		}
	}
}

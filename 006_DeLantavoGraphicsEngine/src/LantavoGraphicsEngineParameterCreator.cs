namespace De.Lantavo.GraphicsEngine
{
	using System;
	using System.Globalization;
	using System.Text.RegularExpressions;

	/// <summary>
	///	 Writes the single parameters and the parameter groups of the graphics engine's setup strings:
	///	 a parameter is written as "/name=value " (a switch without a value as "/name "), a group as
	///	 "/name=(inner) ". Texts are quoted where they need it, truth values written as Y or N, numbers with the invariant culture.
	/// </summary>
	public static class LantavoGraphicsEngineParameterCreator
	{
		private static readonly char[] CharactersToQuote = { ' ', '\t', '\r', '\n', '\x01', '"', '/', '(', ')' };

		private static readonly Regex WhitespaceRun = new Regex(@"\s+", RegexOptions.Compiled);

		/// <summary>
		///	 Writes a switch without a value: "/name ".
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		public static string CreateParameterString(string name)
		{
			CheckName(name);
			return "/" + name + " ";
		}

		/// <summary>
		///	 Writes a text parameter: "/name=value ", quoted ("/name="value" ") when the text holds blanks,
		///	 line separators, slashes, brackets or quotes; a quote inside is escaped with a backslash. A null or
		///	 empty text writes nothing, so a parameter that may be missing can be passed as it is.
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The text.</param>
		public static string CreateParameterString(string name, string value)
		{
			CheckName(name);
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}

			if (value.IndexOfAny(CharactersToQuote) < 0)
			{
				return CreatePlainParameterString(name, value);
			}

			return "/" + name + "=\"" + value.Replace("\"", "\\\"") + "\" ";
		}

		/// <summary>
		///	 Writes a whole number parameter: "/name=value ".
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value.</param>
		public static string CreateParameterString(string name, int value)
		{
			return CreatePlainParameterString(name, value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		///	 Writes a whole number parameter: "/name=value ".
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value.</param>
		public static string CreateParameterString(string name, long value)
		{
			return CreatePlainParameterString(name, value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		///	 Writes a byte parameter: "/name=value ".
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value.</param>
		public static string CreateParameterString(string name, byte value)
		{
			return CreatePlainParameterString(name, value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		///	 Writes a decimal number parameter with a point as decimal separator: "/name=value ".
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value.</param>
		public static string CreateParameterString(string name, double value)
		{
			return CreatePlainParameterString(name, value.ToString("0.######", CultureInfo.InvariantCulture));
		}

		/// <summary>
		///	 Writes a truth value parameter: "/name=Y " or "/name=N ".
		/// </summary>
		/// <param name="name">The name of the parameter.</param>
		/// <param name="value">The value.</param>
		public static string CreateParameterString(string name, bool value)
		{
			return CreatePlainParameterString(name, value ? "Y" : "N");
		}

		/// <summary>
		///	 Writes a parameter group: "/name=(inner) ". The inner parameters are trimmed.
		/// </summary>
		/// <param name="name">The name of the group.</param>
		/// <param name="innerParameters">The parameters inside the group.</param>
		public static string CreateParameterGroup(string name, string innerParameters)
		{
			CheckName(name);
			return "/" + name + "=(" + (innerParameters ?? string.Empty).Trim() + ") ";
		}

		/// <summary>
		///	 Makes a setup text written by hand (for example a printer's setup) fit into a setup string:
		///	 line breaks, tabs and runs of blanks become one blank, and it ends with one blank like every parameter.
		/// </summary>
		/// <param name="setup">The setup text; null gives an empty string.</param>
		public static string NormalizeString(string setup)
		{
			if (string.IsNullOrEmpty(setup))
			{
				return string.Empty;
			}

			string normalized = WhitespaceRun.Replace(setup, " ").Trim();
			return normalized.Length == 0 ? string.Empty : normalized + " ";
		}

		private static string CreatePlainParameterString(string name, string value)
		{
			CheckName(name);
			return "/" + name + "=" + value + " ";
		}

		private static void CheckName(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException("Empty parameter name", "name");
			}
		}
	}
}

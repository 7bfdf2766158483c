// Stand-in for the native graphics engine ("GFF"): the reader of its setup strings.
namespace Lantavo.Stubs.Gff
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// One parameter of a setup string: "/name", "/name=value", "/name="quoted value"" or "/name=(group)".
    /// </summary>
    public sealed class GffParameter
    {
        /// <summary>The name of the parameter.</summary>
        public string Name { get; set; }

        /// <summary>The value; null for a bare flag or a group.</summary>
        public string Value { get; set; }

        /// <summary>The parameters of a group; null for a plain value.</summary>
        public List<GffParameter> Group { get; set; }

        /// <summary>The value of the group member of that name; null when missing.</summary>
        public string Get(string name)
        {
            var parameter = Group?.Find(p => p.Name == name);
            return parameter?.Value ?? (parameter != null && parameter.Group == null ? string.Empty : null);
        }

        /// <summary>Whether the group holds a member of that name.</summary>
        public bool Has(string name) => Group?.Exists(p => p.Name == name) ?? false;

        /// <summary>The number value of the group member of that name.</summary>
        public double GetNumber(string name, double fallback)
        {
            string value = Get(name);
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : fallback;
        }
    }

    /// <summary>
    /// Reads setup strings into parameters.
    /// </summary>
    public static class GffSetup
    {
        /// <summary>Parses a setup string.</summary>
        public static List<GffParameter> Parse(string setup)
        {
            int position = 0;
            return ParseList(setup ?? string.Empty, ref position, false);
        }

        private static List<GffParameter> ParseList(string text, ref int position, bool inGroup)
        {
            var list = new List<GffParameter>();
            while (true)
            {
                while (position < text.Length && char.IsWhiteSpace(text[position]))
                {
                    position++;
                }

                if (position >= text.Length)
                {
                    return list;
                }

                if (text[position] == ')')
                {
                    if (inGroup)
                    {
                        position++;
                        return list;
                    }

                    position++;
                    continue;
                }

                if (text[position] == '/')
                {
                    position++;
                }

                int start = position;
                while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '_'))
                {
                    position++;
                }

                if (position == start)
                {
                    // Text that is no parameter is skipped up to the next blank.
                    while (position < text.Length && !char.IsWhiteSpace(text[position]) && text[position] != ')')
                    {
                        position++;
                    }

                    continue;
                }

                var parameter = new GffParameter { Name = text.Substring(start, position - start) };
                list.Add(parameter);
                if (position < text.Length && text[position] == '=')
                {
                    position++;
                    if (position < text.Length && text[position] == '(')
                    {
                        position++;
                        parameter.Group = ParseList(text, ref position, true);
                    }
                    else if (position < text.Length && text[position] == '"')
                    {
                        position++;
                        var value = new StringBuilder();
                        while (position < text.Length && text[position] != '"')
                        {
                            if (text[position] == '\\' && position + 1 < text.Length && text[position + 1] == '"')
                            {
                                position++;
                            }

                            value.Append(text[position++]);
                        }

                        position++;
                        parameter.Value = value.ToString();
                    }
                    else
                    {
                        start = position;
                        while (position < text.Length && !char.IsWhiteSpace(text[position]) && text[position] != ')')
                        {
                            position++;
                        }

                        parameter.Value = text.Substring(start, position - start);
                    }
                }
            }
        }
    }
}

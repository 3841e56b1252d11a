// Stand-in for the instrument platform: its SCPI parser. Headers match as SCPI does (any case,
// long or short form, [...] optional); values are ON|OFF|1|0, plain numbers or enum member names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Keysight.Ccl.Api
{
    public enum ScpiStatusNumber
    {
        UndefinedHeader = -113,
        SettingsConflict = -221,
        IllegalParameterValue = -224,
        DataCorruptOrStale = -230,
        HardwareMissing = -241
    }
}

namespace Keysight.Ccl.Api.UI
{
    public interface INumericStepProvider { }

    public interface INumericStepProvider<T> { T GetNextValue(T curVal, int stepCount); }

    public class ListValue
    {
        internal readonly float[] Values;
        public ListValue(float[] values) { Values = values; }
        public override string ToString() { return string.Join(",", Values.Select(v => v.ToString(CultureInfo.InvariantCulture))); }
    }
}

namespace Keysight.Ccl.Api.UI.Scpi
{
    public class OverlappedOperationEvent
    {
        public void Set() { }
    }

    public class ScpiTree
    {
        class Node
        {
            public Regex Header;
            public Action<string> Command;
            public Func<string> Query;
        }

        readonly List<Node> m_nodes = new List<Node>();
        readonly IDataDictionary m_data;

        internal ScpiTree(IDataDictionary data) { m_data = data; }

        /// <summary>A header such as "[:SENSe]:FCAPture:LENGth"; a trailing "?" makes it a query only.</summary>
        internal void Add(string header, Action<string> command, Func<string> query)
        {
            var regex = new StringBuilder("^");
            foreach (Match m in Regex.Matches(header.TrimEnd('?'), @"(\[?)([:*])([A-Z0-9]+)([a-z0-9]*)\]?"))
            {
                regex.Append("(?:").Append(Regex.Escape(m.Groups[2].Value)).Append(m.Groups[3].Value);
                if (m.Groups[4].Length > 0)
                    regex.Append("(?:").Append(m.Groups[4].Value).Append(")?");
                regex.Append(m.Groups[1].Length > 0 ? ")?" : ")");
            }
            m_nodes.Add(new Node { Header = new Regex(regex.Append("$").ToString(), RegexOptions.IgnoreCase), Command = command, Query = query });
        }

        /// <summary>A parameter's set and query; the parameter is looked up at each use.</summary>
        internal void AddParameter(string header, Func<object> parameter)
        {
            Add(header, text => Set((Parameter)parameter(), Parse((Parameter)parameter(), text), true), () => Format(((Parameter)parameter()).Boxed));
        }

        /// <summary>Runs one line; gives back a query's reply, or null.</summary>
        internal string Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0)
                return null;
            // Each line is taken as a single command. A SCPI message with several commands joined
            // by ';' is not split as the standard allows, and everything after the first space
            // goes to that one command as its argument.
            int space = line.IndexOf(' ');
            string header = space < 0 ? line : line.Substring(0, space);
            string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
            bool query = header.EndsWith("?");
            header = header.TrimEnd('?');
            if (!header.StartsWith(":") && !header.StartsWith("*"))
                header = ":" + header;
            Node node = m_nodes.FirstOrDefault(n => n.Header.IsMatch(header) && (query ? n.Query != null : n.Command != null));
            if (node == null)
            {
                MessageService.Post(Keysight.Ccl.Api.ScpiStatusNumber.UndefinedHeader, "Undefined header");
                return null;
            }
            try
            {
                if (query)
                    return node.Query();
                node.Command(argument);
            }
            catch (FormatException)
            {
                MessageService.Post(Keysight.Ccl.Api.ScpiStatusNumber.IllegalParameterValue, "Illegal parameter value");
            }
            return null;
        }

        /// <summary>
        /// A set as a user makes it: a disabled parameter refuses it; a numeric one clips to its
        /// limits unless its key is in the NonClippingList.
        /// </summary>
        internal void Set(Parameter parameter, object value, bool byUser)
        {
            if (byUser && !parameter.Enabled)
            {
                MessageService.Post(Keysight.Ccl.Api.ScpiStatusNumber.SettingsConflict, parameter.DisabledErrorMessage);
                return;
            }
            parameter.Boxed = m_data.NonClippingList.Contains(parameter.Key) ? value : parameter.Clip(value);
        }

        static object Parse(Parameter parameter, string text)
        {
            object current = parameter.Boxed;
            if (current is bool)
            {
                if (text == "1" || text.Equals("ON", StringComparison.OrdinalIgnoreCase)) return true;
                if (text == "0" || text.Equals("OFF", StringComparison.OrdinalIgnoreCase)) return false;
                throw new FormatException();
            }
            if (current is Enum)
            {
                foreach (Enum member in ((IEnumParameter)parameter).Members.Keys)
                    if (member.ToString().Equals(text, StringComparison.OrdinalIgnoreCase))
                        return member;
                throw new FormatException();
            }
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static string Format(object value)
        {
            if (value is bool)
                return (bool)value ? "1" : "0";
            return value is IConvertible && !(value is Enum) ? ((IConvertible)value).ToString(CultureInfo.InvariantCulture) : value.ToString();
        }
    }
}

/*
 * Two XML helpers for the parsers: child lookup by name, and channel-number extraction from
 * element names made of 'c' plus a number.
 */
using System;
using System.Xml;

namespace WebSensorParser.Verifiers
{
    public static class ParserBase
    {
        public static XmlNode GetChildNodeByName(XmlNode node, string name)
        {
            foreach (XmlNode n in node.ChildNodes)
                if (n.LocalName == name)
                    return n;
            // Searches direct children only, by exact case-sensitive name, and the first match
            // wins.
            throw new Exception("Node '" + name + "' not found.");
        }

        /// <summary>
        /// Check that node name looks like "c#", where # is a number
        /// </summary>
        public static int CheckNodeIsC(string nodeName)
        {
            if (string.IsNullOrEmpty(nodeName) || nodeName.Length < 2 || !nodeName.StartsWith("c", StringComparison.OrdinalIgnoreCase))
                return 0;
            int num;
            // 'C12' gives 12, while 'cx' and 'c0' give 0, the value that means not a channel.
            if (!int.TryParse(nodeName.Substring(1), out num))
                return 0;
            return num;
        }
    }
}

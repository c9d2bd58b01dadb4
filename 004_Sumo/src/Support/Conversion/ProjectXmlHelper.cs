/*
 * Extension helpers that write XML into an IStringBuilder piece by piece and read typed attributes
 * from an XmlNode. StartXmlTag writes "<name" without a closing '>', so AddXmlParam calls can
 * follow, and the caller appends ">" or "/>" afterwards; CloseXmlTag writes the end tag and a
 * newline. Every reader returns the default when the node has no attribute collection or lacks the
 * key. The int and long readers also return it when parsing fails, while bool and double parsing
 * is left to SumoConverter.
 */
using System;
using System.Linq;
using System.Xml;
using System.Web;
using Sumo.Support.Logging;

namespace Sumo.Support.Conversion
{
    static class ProjectXmlHelper
    {
        public static void StartXmlTag(this DataManipulation.IStringBuilder sbuild, string name)
        {

            sbuild.Append("<");
            sbuild.Append(name);

        }
        /// <summary>
        /// Not an extension method; it writes the given indentation before the tag.
        /// </summary>
        public static void StartXmlTag(string tab, DataManipulation.IStringBuilder sbuild, string name)
        {

            sbuild.Append(tab);
            sbuild.Append("<");
            sbuild.Append(name);

        }
        public static void CloseXmlTag(this DataManipulation.IStringBuilder sbuild, string name)
        {

            sbuild.Append("</");
            sbuild.Append(name);
            sbuild.Append(">\n");

        }
        public static void AddXmlParam(this DataManipulation.IStringBuilder sbuild, string key, string value)
        {
            sbuild.Append(" ");
            // HtmlEncode escapes ampersands, angle brackets and double quotes, so neither key nor
            // value can end the quoted attribute early.
            sbuild.Append(HttpUtility.HtmlEncode(key));
            sbuild.Append("=\"");
            sbuild.Append(HttpUtility.HtmlEncode(value));
            sbuild.Append("\"");

        }
        public static string ReadParamString(this XmlNode node, string key, string defaultvalue)
        {
            if (node.Attributes == null || node.Attributes[key] == null)
                return defaultvalue;
			return node.Attributes[key].Value;
        }
        public static Int32 ReadParamInt(this XmlNode node, string key, Int32 defaultvalue)
        {
            if (node.Attributes == null || node.Attributes[key] == null)
                return defaultvalue;

            try
            {
                // Non-integer or out-of-range text such as "3.5" or "99999999999" throws inside
                // Convert, and the catch returns the default.
                return Convert.ToInt32(node.Attributes[key].Value);
            }
            catch (Exception)
            {
                return defaultvalue;
            }
        }

        public static bool ReadParamBool(this XmlNode node, string key, bool defaultvalue)
        {
            if (node.Attributes == null || node.Attributes[key] == null)
                return defaultvalue;

            return SumoConverter.ToBool(node.Attributes[key].Value);
        }

        public static double ReadParamDouble(this XmlNode node, string key, double defaultvalue)
        {
            if (node.Attributes == null || node.Attributes[key] == null)
                return defaultvalue;

            return SumoConverter.ToDouble(node.Attributes[key].Value, defaultvalue);

        }

        public static Int64 ReadParamLong(this XmlNode node, string key, Int64 defaultvalue)
        {
            if (node.Attributes == null || node.Attributes[key] == null)
                return defaultvalue;

            try
            {
                return Convert.ToInt64(node.Attributes[key].Value);
            }
            catch (Exception)
            {
                return defaultvalue;
            }
        }
    }
}

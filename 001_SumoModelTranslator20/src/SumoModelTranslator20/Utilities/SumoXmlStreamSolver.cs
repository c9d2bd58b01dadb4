/*
 * Base for writing one solver element to an XmlWriter in three steps. StartXml writes the start
 * tag with the subclass's attributes, then its input and output children, then opens a code
 * element and a raw CDATA section. StreamToXml appends code text. EndXml closes the CDATA, the
 * code element and the solver element. The calls must come in that order. WriteRaw does no
 * escaping, so streamed text must not contain "]]>".
 */
using System.Collections.Generic;
using System.Xml;

namespace SumoModelTranslator20.Utilities
{
    internal abstract class SumoXmlStreamSolver
    {
        protected readonly XmlWriter xml;
        protected readonly string code;
        /// <summary>
        /// Filled by PrepareSolver and used by WriteStartNode. The base StreamInput and
        /// StreamOutput then clear it, so subclass overrides start with an empty list.
        /// </summary>
        protected List<KeyValuePair<string, string>> attributes;

        internal SumoXmlStreamSolver(XmlWriter xml, string code)
        {
            this.xml = xml;
            this.code = code;
            attributes = new List<KeyValuePair<string, string>>();
        }

        internal void StartXml()
        {
            PrepareSolver();

            SumoXmlStream.WriteStartNode(xml, "solver", attributes);

            StreamInput();
            StreamOutput();

            // The CDATA is opened by hand with WriteRaw rather than WriteCData, so the code can be
            // streamed in any number of StreamToXml calls before EndXml closes it.
            xml.WriteStartElement("code", "");

            // Streamcode started here
            xml.WriteRaw("<![CDATA[\n");
        }

        internal void StreamToXml(string cdata)
        {
            xml.WriteRaw(cdata);
        }

        internal void EndXml()
        {
            // Streamcode ended here
            xml.WriteRaw("]]>");

            // End <code>
            xml.WriteEndElement();

            // End <solver>
            xml.WriteEndElement();
        }

        protected abstract void PrepareSolver();

        /// <summary>
        /// Subclasses that override this and StreamOutput call the base first to reset the
        /// attribute list.
        /// </summary>
        protected virtual void StreamInput()
        {
            attributes.Clear();
        }

        protected virtual void StreamOutput()
        {
            attributes.Clear();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Xml;

using de.selvovio.aurelio.labM.client.config.model;
using de.selvovio.aurelio.labM.client.util;

namespace de.selvovio.aurelio.labM.client.config.util
{
    /// <summary>
    /// Reads the parameter elements of a connection in the startup file.
    /// </summary>
    public class ParameterImporter
    {
        /// <summary>
        /// Turns each &lt;parameter name="..." value="..."/&gt; element into a ProtocolParameter.
        /// The name is lower-cased, as the protocol importer and the backend read it, so that it
        /// matches the protocol's parameter of that name; the value is kept as written.
        /// </summary>
        public static List<ProtocolParameter> load(XmlNodeList parameterNodes)
        {
            List<ProtocolParameter> parameters = new List<ProtocolParameter>();
            foreach (XmlElement element in parameterNodes)
            {
                String name = XmlTools.getElementAttribute(element, "name", true);
                String value = XmlTools.getElementAttribute(element, "value", false);
                parameters.Add(new ProtocolParameter(name, value));
            }
            return parameters;
        }
    }
}

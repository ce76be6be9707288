/*
 * Holds one named protocol parameter: its value, optional documentation and visibility.
 * XMLProtocolImporter builds these from parameter elements, using each element's default attribute
 * as the value.
 */
using de.selvovio.aurelio.labM.client.util;

namespace de.selvovio.aurelio.labM.client.config.model
{
    public partial class ProtocolParameter
    {
        /// <summary>
        /// A parameter made this way has no documentation and is marked UNDEFINED.
        /// </summary>
        public ProtocolParameter(string name, string value) : this(name, value, null, ProtocolParameterVisibility.UNDEFINED) { }

        public ProtocolParameter(string name, string value, string documentation, ProtocolParameterVisibility visibility)
        {
            this.Name = name;
            this.Value = value;
            this.Documentation = documentation;
            this.Visibility = visibility;

        }

        public string Documentation { get; set; }

        public ProtocolParameterVisibility Visibility { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public override string ToString()
        {
            // Every field goes through StringUtil.Append with an empty prefix, and its label is
            // already glued onto the text.
            string s = "(Protocol Parmeter";
            s = StringUtil.Append(s, ", Name=" + this.Name, "");
            s = StringUtil.Append(s, ", Value=" + this.Value, "");
            s = StringUtil.Append(s, ", Documentation=" + this.Documentation, "");
            s = StringUtil.Append(s, ", Visibility=" + this.Visibility, "");
            s = s + ")";
            return s;
        }
    }
}

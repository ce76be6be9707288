using System;

namespace de.selvovio.aurelio.labM.client.config.model
{
    /// <summary>
    /// One named protocol setting with its default value and visibility.
    /// </summary>
    public partial class ProtocolParameter
    {
        // Name, Visibility and the constructor are declared in ProtocolParameter.Values.cs, which keeps
        // the value in Value and the text in Documentation; these two names are not read.
        public String Description { get; set; }
        public string DefaultVal { get; set; }
    }
}

using System;

namespace de.selvovio.aurelio.labM.client.config.model
{
    /// <summary>
    /// One named protocol setting with its default value and visibility.
    /// </summary>
    public class ProtocolParameter
    {
        public String Name { get; set; }
        public String Description { get; set; }
        public string DefaultVal { get; set; }
        public ProtocolParameterVisibility Visibility { get; set; }

        public ProtocolParameter(String name, String defaultVal, string description, ProtocolParameterVisibility visibility)
        {
            this.Name = name;
            this.DefaultVal = defaultVal;
            this.Description = description;
            this.Visibility = visibility;
        }
    }
}

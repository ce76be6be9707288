/*
 * Model names one device model of a Protocol and builds display text from its name, its optional
 * mode and the protocol's vendor.
 */
using System;

namespace de.selvovio.aurelio.labM.client.config.model
{
    public class Model
    {
        public Protocol Protocol { get; set; }
        public string Kind { get; set; }
        public string Name { get; set; }
        public string Mode { get; set; }
        public string Description
        {
            get
            {
                // Name "A" with Mode "B" gives "A / B"; a null or empty Mode yields Name alone.
                string desc = Name;
                if (!String.IsNullOrEmpty(Mode))
                {
                    desc += " / " + Mode;
                }
                return desc;
            }
        }

        public string FullDescription
        {
            get
            {
                string desc = Name;
                if (!String.IsNullOrEmpty(Mode))
                {
                    desc += " / " + Mode;
                }
                // Protocol must be set before this is read; vendor "V" turns "A / B" into "A / B
                // (V)".
                if (!String.IsNullOrEmpty(Protocol.Vendor))
                {
                    desc += " (" + Protocol.Vendor + ")";
                }
                return desc;
            }
        }
    }
}

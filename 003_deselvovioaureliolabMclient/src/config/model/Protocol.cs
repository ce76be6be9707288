/*
 * Protocol holds a protocol's description, vendor, parameters, features, supported devices and
 * models. The constructor creates each collection empty, so callers can add entries without null
 * checks. FullDescription appends the vendor to the description for display.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.labM.client.util;

namespace de.selvovio.aurelio.labM.client.config.model
{
    public class Protocol
    {
        public String Name { get; set; }
        public String Description { get; set; }
        public string Vendor { get; set; }
        public List<ProtocolParameter> Parameters { get; set; }
        public IDictionary<string, string> Features;
        public IDictionary<string, ConnectionDevice> SupportedDevices { get; set; }
        public List<Model> Models { get; set; }

        public Protocol()
        {
            this.Parameters = new List<ProtocolParameter>();
            this.Features = new Dictionary<string, string>();
            this.SupportedDevices = new Dictionary<string, ConnectionDevice>();
            this.Models = new List<Model>();
        }

        public override string ToString()
        {
            String s = "";
            // Only Description is included in the string form.
            s = StringUtil.Append(s, Description, "Description=");
            return s;
        }

        public string FullDescription
        {
            get
            {
                string desc = Description;
                // Null and empty vendors are skipped; Description "D" with Vendor "V" gives "D
                // (V)".
                if (Vendor != null && Vendor.Length > 0)
                {
                    desc += " (" + Vendor + ")";
                }
                return desc;
            }
        }
    }
}

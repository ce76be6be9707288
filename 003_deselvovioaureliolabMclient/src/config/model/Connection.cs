using System.Collections.Generic;
using System;
using de.selvovio.aurelio.labM.client.util;

namespace de.selvovio.aurelio.labM.client.config.model
{
    /// <summary>
    /// Links a host or instrument connection to a model, from which the protocol and the list of
    /// supported devices follow.
    /// </summary>
    public class Connection
    {
        public enum ConnectionMode
        {
            Host = 0,
            Instrument = 1

        };

        private string name = null;
        private Model model = null;
        private ConnectionDevice device = null;

        /// <summary>
        /// Gets or sets the CLS generic name of the instrument (Technology) of the connection 
        /// </summary>
        /// <value>
        /// The CLS name.
        /// </value>
        public string Name
        {
            // When a model is set, its description overrides any name assigned directly, so a name
            // set here only shows while the model is null.
            get
            {
                if (model != null)
                {
                    return model.Description;
                }
                return name;
            }
            set
            {
                this.name = value;
            }
        }

        public string SenderNo { get; set; }

        public ConnectionGroup ConnectionGroup { get; set; }

        /// <summary>
        /// Gets or sets the collection of connection parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        public List<ProtocolParameter> Parameters { get; set; }

        /// <summary>
        /// Gets or sets the model the connection is based on.
        /// </summary>
        public Model Model
        {
            get
            {
                return model;
            }

            set
            {
                // Assigning an equal model keeps the current device; only a real change clears it.
                // Setting null while a model is present calls Equals with null rather than
                // skipping.
                if (model == null || !model.Equals(value))
                {
                    model = value;

                    // A new model may come with a different protocol, so the device must be set
                    // again afterwards to get that protocol's defaults.
                    device = null; // if model has changed, we don't know the exact kind of device
                }
            }

        }

        /// <summary>
        /// Gets the protocol of the connection
        /// </summary>
        public Protocol Protocol
        {
            get
            {
                if (Model == null)
                {
                    return null;
                }
                return Model.Protocol;
            }
        }

        /// <summary>
        /// Gets or sets whether the connection talks to a host or to an instrument.
        /// </summary>
        public ConnectionMode TalkingTo { get; set; }

        /// <summary>
        /// Gets or sets the protocol specific settings.
        /// </summary>
        public ConnectionDevice Device
        {
            get
            {
                return device;
            }

            set
            {

                // A null device clears the setting; defaults are only looked up for a non-null
                // device.
                this.device = value;

                if (Protocol != null && device != null)
                {
                    ConnectionDevice defaults;
                    // A kind the protocol does not list leaves DefaultValues as it was; defaults
                    // only come from the protocol of the model assigned at this point, so set
                    // Model before Device.
                    Protocol.SupportedDevices.TryGetValue(device.Kind, out defaults);
                    if (defaults != null)
                    {
                        device.DefaultValues = defaults;
                    }
                }
            }


        }


        public string Description
        {
            get
            {
                // Starts from an empty string so that a connection with neither protocol nor
                // device yields an empty description rather than null.
                string s = "";
                if (Protocol != null)
                {
                    s = StringUtil.Append(s, Protocol.Description, null);
                }
                if (Device != null)
                {
                    s = StringUtil.Append(s, Device.Description, null);
                }
                return s;
            }
        }
        public override string ToString()
        {
            string s = "(Connection";

            s = StringUtil.Append(s, Name, "Name=");
            s = StringUtil.Append(s, Protocol, "Protocol=");
            s = StringUtil.Append(s, Device, "Device=");

            s += ")";

            return s;
        }
    }
}    

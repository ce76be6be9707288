/*
 * Describes a socket connection device with an optional port, server flag and IP address. Each of
 * them may be left null so that it falls back to a separate defaults object. The OrDefault
 * properties read the device's own value first and then the default. Their setters store null when
 * the new value equals the default, so only real overrides stay set on the device.
 */
using System;
using de.selvovio.aurelio.labM.client.util;

namespace de.selvovio.aurelio.labM.client.config.model
{
	public class ConnectionDeviceSocket : ConnectionDevice
	{
		public int? Port { get; set; }
		public bool? Server { get; set; }
		public string IP { get; set; }

		public override string Kind
		{
			get { return "socket"; }
		}

		public override string ToString()
		{
			String res = "(Socket";
			res = res.Append(Port, "Port=");
			res = res.Append(Server, "Server=");
			res = res.Append(IP, "IP=");
			return res + ")";
		}

		public override ConnectionDevice DefaultValues
		{
			get { return defaultValues; }
			// The cast requires a ConnectionDeviceSocket or null; any other ConnectionDevice
			// throws InvalidCastException.
			set { defaultValues = (ConnectionDeviceSocket)value; }
		}

		public ConnectionDeviceSocket defaultValues;

		public int? PortOrDefault
		{
			get { return Port ?? (defaultValues != null ? defaultValues.Port : null); }
			set
			{
				// Example: with a default Port of 4000, setting 4000 clears Port to null so reads
				// follow the default, while setting 5000 stores 5000.
				if(defaultValues != null && defaultValues.Port != null && defaultValues.Port.Equals(value))
					this.Port = null;
				else
					Port = value;
			}
		}

		public bool? ServerOrDefault
		{
			get { return Server ?? (defaultValues != null ? defaultValues.Server : null); }
			set
			{
				if(defaultValues != null && defaultValues.Server != null && defaultValues.Server.Equals(value))
					this.Server = null;
				else
					Server = value;
			}
		}

		public String IPOrDefault
		{
			get
			{
				if(IP != null)
					return IP;
				if(defaultValues != null)
					return defaultValues.IP;
				return null;
			}
			set
			{
				if(defaultValues != null && defaultValues.IP != null && defaultValues.IP.Equals(value))
					this.IP = null;
				else
					IP = value;
			}
		}

		public override string Description
		{
			get
			{
				// Uses the localized name of Kind plus the device's own Port, not the default
				// port.
				String res = I18NDictionary.CurrentI18NDictionary.getI18N(Kind, new string[0]);
				res = res.Append(Port, "Port ");
				return res;
			}
		}
	}
}

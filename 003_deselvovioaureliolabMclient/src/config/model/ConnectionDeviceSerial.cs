/*
 * Holds the settings of a serial connection, each nullable so that null means unset. Each
 * OrDefault property reads the device's own value, or else the value of the defaultValues device,
 * and on write stores null when the value equals that default, so only deviations stay set.
 * ToString lists the values that are set, and Description shows the translated kind with the
 * explicit port.
 */
using System;
using de.selvovio.aurelio.labM.client.util;

namespace de.selvovio.aurelio.labM.client.config.model
{
	/// <summary>
	/// Serial connection. The values use the words of the backend's serial device: parity
	/// none/even/odd/mark/space, stop bits 1/1.5/2/0, handshake none/xonxoff/rtscts/dtr joined
	/// with '+'. The port is the number of the COM port.
	/// </summary>
	public class ConnectionDeviceSerial : ConnectionDevice
	{
		public int? Port { get; set; }
		public long? BaudRate { get; set; }
		public int? DataBits { get; set; }
		/// <summary>
		/// The string settings are compared with Equals, so case matters: "Even" is kept even when
		/// the default is "even".
		/// </summary>
		public string Parity { get; set; }
		public string StopBits { get; set; }
		public string Handshake { get; set; }

		public override string Kind
		{
			get { return "serial"; }
		}

		public override string ToString()
		{
			String res = "(Serial";
			// Unset values add nothing, so Port 3 and BaudRate 9600 alone give "(Serial Port=3
			// BaudRate=9600)".
			res = res.Append(Port, "Port=");
			res = res.Append(BaudRate, "BaudRate=");
			res = res.Append(DataBits, "DataBits=");
			res = res.Append(Parity, "Parity=");
			res = res.Append(StopBits, "StopBits=");
			res = res.Append(Handshake, "Handshake=");
			return res + ")";
		}

		public override ConnectionDevice DefaultValues
		{
			get { return defaultValues; }
			// A device of another kind fails this cast with an InvalidCastException; null removes
			// the defaults.
			set { defaultValues = (ConnectionDeviceSerial)value; }
		}

		public ConnectionDeviceSerial defaultValues;

		public int? PortOrDefault
		{
			// With Port null and a default Port of 2 this reads 2; with Port 5 it reads 5; with
			// neither it reads null.
			get { return Port ?? (defaultValues != null ? defaultValues.Port : null); }
			set
			{
				// As with the socket: a value equal to the default is stored as null.
				if(defaultValues != null && defaultValues.Port != null && defaultValues.Port.Equals(value))
					this.Port = null;
				else
					Port = value;
			}
		}

		public long? BaudRateOrDefault
		{
			get { return BaudRate ?? (defaultValues != null ? defaultValues.BaudRate : null); }
			set
			{
				// With a default of 9600, setting 9600 stores null and the property still reads
				// 9600 from the default, while setting 19200 stores 19200.
				if(defaultValues != null && defaultValues.BaudRate != null && defaultValues.BaudRate.Equals(value))
					this.BaudRate = null;
				else
					BaudRate = value;
			}
		}

		public int? DataBitsOrDefault
		{
			get { return DataBits ?? (defaultValues != null ? defaultValues.DataBits : null); }
			set
			{
				if(defaultValues != null && defaultValues.DataBits != null && defaultValues.DataBits.Equals(value))
					this.DataBits = null;
				else
					DataBits = value;
			}
		}

		public String ParityOrDefault
		{
			get { return Parity ?? (defaultValues != null ? defaultValues.Parity : null); }
			set
			{
				if(defaultValues != null && defaultValues.Parity != null && defaultValues.Parity.Equals(value))
					this.Parity = null;
				else
					Parity = value;
			}
		}

		public String StopBitsOrDefault
		{
			get { return StopBits ?? (defaultValues != null ? defaultValues.StopBits : null); }
			set
			{
				if(defaultValues != null && defaultValues.StopBits != null && defaultValues.StopBits.Equals(value))
					this.StopBits = null;
				else
					StopBits = value;
			}
		}

		public String HandshakeOrDefault
		{
			get { return Handshake ?? (defaultValues != null ? defaultValues.Handshake : null); }
			set
			{
				if(defaultValues != null && defaultValues.Handshake != null && defaultValues.Handshake.Equals(value))
					this.Handshake = null;
				else
					Handshake = value;
			}
		}

		public override string Description
		{
			get
			{
				// With Port 3 this gives the translated kind followed by " COM3".
				String res = I18NDictionary.CurrentI18NDictionary.getI18N(Kind, new string[0]);
				// Like the socket, only the explicit port is shown, as the backend names it.
				res = res.Append(Port, "COM");
				return res;
			}
		}
	}
}

using System;
using System.Collections.Generic;
using de.selvovio.aurelio.labM.client.config.model;
using de.selvovio.aurelio.labM.client.util;

namespace de.selvovio.aurelio.labM.client.cs.de.selvovio.aurelio.labM.client.UI.components
{
    /// <summary>
    /// The values the connection page offers for serial and socket devices. They are the values
    /// the backend's devices accept; the words are those of its serial device. Each list but the
    /// handshakes starts with an empty entry for "not set". A number the connection's device holds
    /// that is not among the usual ones is offered too, so that it can be shown.
    /// </summary>
    public class ConfigValueProvider
    {
        private static readonly int[] serialPorts = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
        private static readonly long[] baudRates = { 110, 300, 600, 1200, 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200 };
        private static readonly int[] dataBits = { 5, 6, 7, 8 };
        private static readonly string[] parities = { "none", "even", "odd", "mark", "space" };
        private static readonly string[] stopBits = { "1", "1.5", "2", "0" };
        /// <summary>
        /// "none" comes first: the page treats item 0 as the choice that excludes all others.
        /// </summary>
        private static readonly string[] handshakes = { "none", "xonxoff", "rtscts", "dtr" };

        /// <summary>
        /// COM port numbers, shown as "COM1" and so on.
        /// </summary>
        public static TranslatedList<int?> GetAvailableSerialPorts(Connection connection)
        {
            TranslatedList<int?> list = new TranslatedList<int?>(new int?[0], null, true);
            ConnectionDeviceSerial device = serialDevice(connection);
            foreach (int? port in withCurrent(serialPorts, device == null ? null : device.PortOrDefault))
            {
                list.Add(new TranslatedList<int?>.TranslatedListItem(port, "COM" + port));
            }
            return list;
        }

        public static TranslatedList<long?> GetAvailableBaudRates(Connection connection)
        {
            ConnectionDeviceSerial device = serialDevice(connection);
            return new TranslatedList<long?>(withCurrent(baudRates, device == null ? null : device.BaudRateOrDefault), null, true);
        }

        public static TranslatedList<int?> GetAvailableDataBits(Connection connection)
        {
            ConnectionDeviceSerial device = serialDevice(connection);
            return new TranslatedList<int?>(withCurrent(dataBits, device == null ? null : device.DataBitsOrDefault), null, true);
        }

        public static TranslatedList<string> GetAvailableParities(Connection connection)
        {
            return new TranslatedList<string>(parities, null, true);
        }

        public static TranslatedList<string> GetAvailableStopBits(Connection connection)
        {
            return new TranslatedList<string>(stopBits, null, true);
        }

        public static TranslatedList<string> GetAvailableHandshakes(Connection connection)
        {
            return new TranslatedList<string>(handshakes, null, false);
        }

        /// <summary>
        /// true is the server (the backend listens), false the client (it connects to the host).
        /// </summary>
        public static TranslatedList<bool?> GetAvailableSocketModes(Connection connection)
        {
            TranslatedList<bool?> list = new TranslatedList<bool?>(new bool?[0], null, true);
            list.Add(new TranslatedList<bool?>.TranslatedListItem(true, I18NDictionary.CurrentI18NDictionary.getI18N("server")));
            list.Add(new TranslatedList<bool?>.TranslatedListItem(false, I18NDictionary.CurrentI18NDictionary.getI18N("client")));
            return list;
        }

        /// <summary>
        /// Joins the chosen handshake modes with '+', as the backend reads them, e.g. {"rtscts",
        /// "dtr"} gives "rtscts+dtr". No mode gives null, so the device keeps its default.
        /// </summary>
        public static string CombineHandshakeModes(string[] modes)
        {
            List<string> parts = new List<string>();
            foreach (string mode in modes)
            {
                if (!String.IsNullOrEmpty(mode))
                {
                    parts.Add(mode);
                }
            }
            if (parts.Count == 0)
            {
                return null;
            }
            return String.Join("+", parts.ToArray());
        }

        /// <summary>
        /// Splits a handshake setting into its modes, trimmed and lower-cased, as the backend does:
        /// "xonxoff + rtscts" gives {"xonxoff", "rtscts"}; null gives none.
        /// </summary>
        public static string[] SplitHandshakeModes(string handshake)
        {
            List<string> modes = new List<string>();
            if (handshake != null)
            {
                foreach (string part in handshake.Split('+'))
                {
                    string mode = part.Trim().ToLowerInvariant();
                    if (mode.Length > 0)
                    {
                        modes.Add(mode);
                    }
                }
            }
            return modes.ToArray();
        }

        private static ConnectionDeviceSerial serialDevice(Connection connection)
        {
            return connection == null ? null : connection.Device as ConnectionDeviceSerial;
        }

        private static List<V?> withCurrent<V>(V[] values, V? current) where V : struct
        {
            List<V?> result = new List<V?>();
            foreach (V value in values)
            {
                result.Add(value);
            }
            if (current != null && !result.Contains(current))
            {
                result.Add(current);
            }
            return result;
        }
    }
}

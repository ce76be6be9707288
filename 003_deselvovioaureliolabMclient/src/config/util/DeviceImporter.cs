/*
 * Builds one connection device from an XML element whose tag name picks the type: file, socket or
 * serial. Each branch starts from a new device object and copies only the attributes that are
 * present, so an absent attribute keeps whatever the device class starts with. Numeric and boolean
 * attributes are parsed right away, and any other tag name throws an exception.
 * XMLProtocolImporter lets that exception through, so it ends the whole protocol import.
 */
using System.Xml;
using System;

using de.selvovio.aurelio.labM.client.config.model;
using de.selvovio.aurelio.labM.client.util;

namespace de.selvovio.aurelio.labM.client.config.util
{
    /// <summary>
    /// Helper for creation of device implementations from XML
    /// </summary>
    public class DeviceImporter
    {
        /// <summary>
        /// Loads connection device definition from XML.
        /// </summary>
        /// <param name="actualDeviceElement">definition element</param>
        /// <returns>device with default values set</returns>
        public static ConnectionDevice load(XmlElement actualDeviceElement)
        {
            String s;

            // The tag name is compared with ordinal, case-sensitive equality, so "File" or
            // "SOCKET" falls through to the exception at the end.
            if (actualDeviceElement.Name.Equals("file"))
            {
                ConnectionDeviceFile deviceFile = new ConnectionDeviceFile();

                // writer part

                XmlElement writefile = (XmlElement)actualDeviceElement.SelectSingleNode("writefile");
                // Only the first writefile child is read, and any further writefile elements are
                // ignored.
                if (writefile != null)
                {
                    // A WriteFile object is created here only if the new device does not already
                    // carry one, and an existing one is reused.
                    if (deviceFile.WriteFile == null)
                    {
                        deviceFile.WriteFile = new WriteFile();
                    }
                    if ((s = XmlTools.getElementAttribute(writefile, "path", false)) != null)
                    {
                        deviceFile.WriteFile.Path = s;
                    }

                    if ((s = XmlTools.getElementAttribute(writefile, "name", false)) != null)
                    {
                        deviceFile.WriteFile.Name = s;
                    }
                }


                // readers

                XmlNodeList readfiles = actualDeviceElement.SelectNodes("readfile");
                // i counts readfile elements from 1 and pairs the n-th element with
                // ReadFiles[n-1]. For example, the third readfile against a list of two entries
                // appends a new one, while the first readfile against that list updates entry 0.
                int i = 0;
                foreach (XmlElement readfile in readfiles)
                {
                    i++;
                    ReadFile r;


                    // The list grows by at most one entry per element, so the indices stay
                    // contiguous.
                    if (deviceFile.ReadFiles.Count < i)
                    {
                        // not enough entries, must add a new one
                        deviceFile.AddReadFile(r = new ReadFile());
                    }
                    else
                    {
                        // entry exists
                        r = deviceFile.ReadFiles[i - 1];
                    }


                    if ((s = XmlTools.getElementAttribute(readfile, "path", false)) != null)
                    {
                        r.Path = s;
                    }

                    if ((s = XmlTools.getElementAttribute(readfile, "name", false)) != null)
                    {
                        r.Name = s;
                    }

                }

                return deviceFile;
            }
            else if (actualDeviceElement.Name.Equals("socket"))
            {
                ConnectionDeviceSocket deviceSocket = new ConnectionDeviceSocket();


                if ((s = XmlTools.getElementAttribute(actualDeviceElement, "port", false)) != null)
                {
                    // Int32.Parse throws on non-numeric text such as "abc" or on values outside
                    // the Int32 range.
                    deviceSocket.Port = Int32.Parse(s);
                }

                if ((s = XmlTools.getElementAttribute(actualDeviceElement, "server", false)) != null)
                {
                    // Boolean.Parse accepts "true" or "false" in any case, with surrounding
                    // whitespace, and throws on anything else, such as "yes" or "1".
                    deviceSocket.Server = Boolean.Parse(s);
                }

                if ((s = XmlTools.getElementAttribute(actualDeviceElement, "ip", false)) != null)
                {
                    deviceSocket.IP = s;
                }


                return deviceSocket;
            }
            else if (actualDeviceElement.Name.Equals("serial"))
            {
                ConnectionDeviceSerial deviceSerial = new ConnectionDeviceSerial();


                if ((s = XmlTools.getElementAttribute(actualDeviceElement, "port", false)) != null)
                {
                    // As with the socket port, the serial port, baudrate and databits throw on
                    // text that is not an integer.
                    deviceSerial.Port = Int32.Parse(s);
                }

                if ((s = XmlTools.getElementAttribute(actualDeviceElement, "baudrate", false)) != null)
                {
                    deviceSerial.BaudRate = Int32.Parse(s);
                }

                if ((s = XmlTools.getElementAttribute(actualDeviceElement, "databits", false)) != null)
                {
                    deviceSerial.DataBits = Int32.Parse(s);
                }

                // Parity and handshake pass true as the last argument, unlike the other serial
                // attributes. Both are stored as raw strings with no check.
                if ((s = XmlTools.getElementAttribute(actualDeviceElement, "parity", true)) != null)
                {
                    deviceSerial.Parity = s;
                }

                if ((s = XmlTools.getElementAttribute(actualDeviceElement, "stopbits", false)) != null)
                {
                    deviceSerial.StopBits = s;
                }

                if ((s = XmlTools.getElementAttribute(actualDeviceElement, "handshake", true)) != null)
                {
                    deviceSerial.Handshake = s;
                }

                return deviceSerial;
            }

            // The exception is reached for any element name other than the three handled above,
            // for example "usb".
            throw new Exception("no valid device child found");
        }
    }
}

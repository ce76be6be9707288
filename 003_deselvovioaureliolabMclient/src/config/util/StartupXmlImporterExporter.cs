/*
 * Reads and writes the startup configuration XML: a configuration root holding connectiongroup
 * elements, each with connection elements that carry attributes, an optional device child and
 * parameter children. Import rebuilds groups and connections and resolves each model through the
 * ProtocolDictionary. It hands devices to DeviceImporter and parameters to ParameterImporter.
 * Export walks the same tree in reverse and writes only non-null attributes. Before saving the
 * document as text, it may assign generated sender ids to connections that lack one.
 */
using System;
using System.IO;
using System.Xml;

using de.selvovio.aurelio.labM.client.config.model;
using de.selvovio.aurelio.labM.client.util;

namespace de.selvovio.aurelio.labM.client.config.util
{
	public class StartupXmlImporterExporter
	{
		public static Configuration import(string fileName, ProtocolDictionary protocolDictionary)
		{
			var configuration = new Configuration();
			var document = XmlTools.loadDocumentFromFile(fileName);
			var docElem = document.DocumentElement;
			// The comparison is case-sensitive; any other root element name aborts the import with
			// an exception.
			if(!docElem.Name.Equals("configuration"))
			{
				throw new Exception(fileName + " is not a configuration XML file");
			}
			var connectionGroupNodeList = docElem.SelectNodes("connectiongroup");
			if(connectionGroupNodeList != null)
			{
				foreach(var connectionGroupNode in connectionGroupNodeList)
				{
					var connectionGroupElement = connectionGroupNode as XmlElement;

					var connectionGroupName = XmlTools.getElementAttribute(connectionGroupElement, "name");
					var connectionGroup = new ConnectionGroup(connectionGroupName);
					configuration.ConnectionGroups.Add(connectionGroup);

					var connectionNodeList = connectionGroupElement.SelectNodes("connection");
					if(connectionNodeList != null)
					{
						foreach(var connectionNode in connectionNodeList)
						{
							var connectionElement = connectionNode as XmlElement;
							var connection = new Connection();

							var connectionName = XmlTools.getElementAttribute(connectionElement, "name");
							connection.Name = connectionName;

							connection.SenderNo = XmlTools.getElementAttribute(connectionElement, "senderid");

							// Only the exact lowercase "host" selects Host, and any other value
							// gives Instrument; export writes TalkingTo lowercased, so Host
							// round-trips as "host".
							var talkingTo = XmlTools.getElementAttribute(connectionElement, "talkingto", true);
							if(talkingTo.Equals("host"))
								connection.TalkingTo = Connection.ConnectionMode.Host;
							else
								connection.TalkingTo = Connection.ConnectionMode.Instrument;

							var protocolName = XmlTools.getElementAttribute(connectionElement, "protocol", true);
							// The connection name is used as the model description, with a
							// fallback to the first model of the named protocol, or null.
							var model = protocolDictionary.GetModelByName(connectionName, protocolName);
							connection.Model = model;

							var connectionDeviceNode = connectionElement.SelectSingleNode("device/*") as XmlElement;
							if(connectionDeviceNode != null)
							{
								connection.Device = DeviceImporter.load(connectionDeviceNode);
							}

							var parmNodeList = connectionElement.SelectNodes("child::parameter");
							if(parmNodeList != null)
							{
								connection.Parameters = ParameterImporter.load(parmNodeList);
							}

							connectionGroup.Connections.Add(connection);
							// Sets the back link so each connection knows the group it was loaded
							// into.
							connection.ConnectionGroup = connectionGroup;
						}
					}
				}
			}

			return configuration;
		}

		public static void export(Configuration configuration, string fileName)
		{
			XmlDocument document = XmlTools.createDocument();
			XmlElement rootElement = XmlTools.addElement(document, "configuration");

			foreach(var group in configuration.ConnectionGroups)
			{
				XmlElement groupElement = XmlTools.addElement(rootElement, "connectiongroup");
				XmlTools.addAttribute(groupElement, "name", group.Name);

				foreach(var connection in group.Connections)
				{
					XmlElement connectionElement = XmlTools.addElement(groupElement, "connection");

					addAttribute(connectionElement, "name", connection.Name);
					if(connection.Protocol != null)
					{
						addAttribute(connectionElement, "protocol", connection.Protocol.Name);
					}

					// Lowercased so that import's exact "host" check recognises the value again.
					addAttribute(connectionElement, "talkingto", connection.TalkingTo.ToString().ToLower());

					string senderNo = connection.SenderNo;
					// A missing sender id is generated and written back to the connection, so
					// export changes the in-memory configuration. Generation is skipped without a Protocol.
					if(String.IsNullOrEmpty(senderNo) && connection.Protocol != null)
					{
						senderNo = makeUniqueSenderID(configuration, connection.Protocol.Name);
						connection.SenderNo = senderNo;
					}
					addAttribute(connectionElement, "senderid", senderNo);

					if(connection.Parameters != null)
					{
						foreach(var param in connection.Parameters)
						{
							XmlElement paramsElement = XmlTools.addElement(connectionElement, "parameter");
							addAttribute(paramsElement, "name", param.Name);
							// Value is written as the parameter value, which import reads back.
							addAttribute(paramsElement, "value", param.Value);
						}
					}

					if(connection.Device != null)
					{
						XmlElement deviceElement = XmlTools.addElement(connectionElement, "device");

						// Subtypes are tested in order; a device of any other type produces an
						// empty device element.
						if(connection.Device is ConnectionDeviceFile)
						{
							var connectionDeviceFile = (ConnectionDeviceFile)connection.Device;
							XmlElement fileElement = XmlTools.addElement(deviceElement, "file");
							if(connectionDeviceFile.WriteFile != null)
							{
								XmlElement writeFileElement = XmlTools.addElement(fileElement, "writefile");
								addAttribute(writeFileElement, "path", connectionDeviceFile.WriteFile.Path);
								addAttribute(writeFileElement, "name", connectionDeviceFile.WriteFile.Name);
							}

							// ReadFiles must be non-null, because it is iterated without a check.
							foreach(var readFile in connectionDeviceFile.ReadFiles)
							{
								XmlElement readFileElement = XmlTools.addElement(fileElement, "readfile");
								addAttribute(readFileElement, "path", readFile.Path);
								addAttribute(readFileElement, "name", readFile.Name);
							}

						} else if(connection.Device is ConnectionDeviceSocket)
						{
							var connectionDeviceSocket = (ConnectionDeviceSocket)connection.Device;
							XmlElement socketElement = XmlTools.addElement(deviceElement, "socket");
							// A null Port is boxed to null, and addAttribute then omits the
							// attribute.
							addAttribute(socketElement, "port", connectionDeviceSocket.Port);
							// Written explicitly as "true" or "false" because bool.ToString would
							// give "True" or "False".
							addAttribute(socketElement, "server", connectionDeviceSocket.Server == null ? null : (connectionDeviceSocket.Server.Value ? "true" : "false"));
							addAttribute(socketElement, "ip", connectionDeviceSocket.IP);
						}
						else if (connection.Device is ConnectionDeviceSerial)
						{
							var connectionDeviceSerial = (ConnectionDeviceSerial)connection.Device;
							XmlElement serialElement = XmlTools.addElement(deviceElement, "serial");
							addAttribute(serialElement, "port", connectionDeviceSerial.Port);
							addAttribute(serialElement, "baudrate", connectionDeviceSerial.BaudRate);
							addAttribute(serialElement, "databits", connectionDeviceSerial.DataBits);
							addAttribute(serialElement, "parity", connectionDeviceSerial.Parity);
							addAttribute(serialElement, "stopbits", connectionDeviceSerial.StopBits);
							addAttribute(serialElement, "handshake", connectionDeviceSerial.Handshake);
						}
					}
				}
			}

			// StreamWriter overwrites any existing file at fileName.
			using(StreamWriter outfile = new StreamWriter(fileName))
			{
				outfile.Write(XmlTools.getDocumentAsString(document));
			}
		}

		/// <summary>
		/// Tries protocolName, then protocolName1, protocolName2 and so on, until no connection in
		/// any group holds that sender number, ignoring case. Example: with "astm" and "ASTM1"
		/// taken, it returns "astm2".
		/// </summary>
		private static string makeUniqueSenderID(Configuration configuration, string protocolName)
		{
			int ind = 0;
			string senderId;
			for(;;)
			{
				senderId = protocolName + (ind == 0 ? "" : ind.ToString());
				if(configuration.GetConnectionBySenderNo(senderId) == null)
					break;
				ind++;
			}
			return senderId;
		}

		private static void addAttribute(XmlElement element, string name, object val)
		{
			// Null values, including empty nullables, are skipped so the attribute is left out;
			// other values are written via ToString.
			if(val != null)
			{
				XmlTools.addAttribute(element, name, val.ToString());
			}
		}
	}
}

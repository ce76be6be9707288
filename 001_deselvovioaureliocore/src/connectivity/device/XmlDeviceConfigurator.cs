/*
 * Copies settings from a device's XML element onto a device object that already exists. configure
 * checks that the element name (file, socket or serial) matches the device's concrete type,
 * applies the type-specific attributes, and then applies the common charset attribute. A missing
 * attribute generally leaves the device's current setting untouched, so configuring an already
 * populated device only overrides what the element states. Unknown afterread or writemode values
 * and unparsable expression attributes throw. Expression attributes are parsed into script Values
 * by getAttribAsValue.
 */
namespace de.selvovio.aurelio.core.connectivity.device
{
using System;
using System.Xml;
using System.Text;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.util.xml;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.parser;
using de.selvovio.aurelio.core.script.datatypes;
/// <summary>
/// Works like a Factory for Devices. Initializes the device depending from the xml configuration.
/// </summary>
public class XmlDeviceConfigurator
{
    /// <summary>
    ///  Initializes a device depending from the xml configuration.
    /// </summary>
    public void configure(Device device, XmlElement deviceElement)
    {
        // A null device or element is a silent no-op, not an error.
        if (device == null || deviceElement == null)
        {
            return;
        }

        // Element names are compared case-sensitively here, unlike the type names in
        // DefaultDeviceFactory. A mismatch throws before any setting is applied.
        if (deviceElement.Name.Equals("file") && device is DeviceFile)
        {
            configureDeviceFile((DeviceFile)device, deviceElement);
        }
        else if (deviceElement.Name.Equals("socket") && device is DeviceSocket)
        {
            configureDeviceSocket((DeviceSocket)device, deviceElement);
        }
        else if (deviceElement.Name.Equals("serial") && device is DeviceSerial)
        {
            configureDeviceSerial((DeviceSerial)device, deviceElement);
        }
        else
        {
            throw new Exception("devicetype and element do not match");
        }

        // The common settings run last, only after the type-specific part has finished without
        // throwing.
        configureDevice(device, deviceElement);
    }


    /// <summary>
    /// Contains the specific initialization of the generalized attributes.
    /// </summary>
    /// <param name="device"></param>
    /// <param name="element"></param>
    private void configureDevice(Device device, XmlElement element)
    {
        // An empty or absent charset keeps the device's current encoding. An unknown encoding name
        // makes Encoding.GetEncoding throw.
        String cs = XmlTools.safeGetAttrib(element, "charset", false);
        if ((cs != null) && (cs.Length > 0))
        {
            device.setCharset(Encoding.GetEncoding(cs));
        }
    }

    /// <summary>
    /// </summary>
    /// <param name="deviceFile"></param>
    /// <param name="fileElement"></param>
    private void configureDeviceFile(DeviceFile deviceFile, XmlElement fileElement)
    {
        // The -1 default marks an absent attribute, and only positive values are applied, so a
        // pollinterval of 0 is ignored.
        int pi = XmlTools.safeGetIntegerAttrib(fileElement, "pollinterval", - 1);
        if (pi > 0)
        {
            deviceFile.setPollTime(pi);
        }

        // This is the device-level path. Each readfile and the writefile can carry their own path,
        // read later into the same fpath variable.
        String fpath = XmlTools.safeGetAttribOrNull(fileElement, "path", false);
        if (fpath != null)
        {
            deviceFile.setFilePathPattern(fpath);
        }

        int _i = 0;
        // Readfile elements are matched to the device's existing ReadFile entries by position: the
        // first element updates entry 0, the second entry 1, and so on. Elements beyond the
        // existing count create and add new entries. Existing entries without a matching element
        // are left as they are.
        foreach (XmlElement readFileElem in fileElement.SelectNodes("readfile"))
        {
            DeviceFile.ReadFile readFile;
            if (deviceFile.getFilesToRead().Count > _i)
            {
                readFile = deviceFile.getFilesToRead()[_i];
            }
            else
            {
                readFile = new DeviceFile.ReadFile();
                // The new entry is attached to the device before its attributes are checked, so a
                // throw below leaves it registered with only partial settings.
                deviceFile.addFileToRead(readFile);
            }

            String fileNameRead = XmlTools.safeGetAttribOrNull(readFileElem, "name", false);
            String rename = XmlTools.safeGetAttribOrNull(readFileElem, "renameto", false);
            String lockfileRead = XmlTools.safeGetAttribOrNull(readFileElem, "lockfile", false);
            String semaphorefileRead = XmlTools.safeGetAttribOrNull(readFileElem, "semaphorefile", false);
            int waitbeforeread = XmlTools.safeGetIntegerAttrib(readFileElem, "waitbeforeread", - 1);
            String afterread = XmlTools.safeGetAttribOrNull(readFileElem, "afterread", false);
            String charsetRead = XmlTools.safeGetAttribOrNull(readFileElem, "charset", false);
            // Reuses fpath: from here on it holds this readfile's own path, not the device-level
            // path already applied above.
            fpath = XmlTools.safeGetAttribOrNull(readFileElem, "path", false);
            Value beforeRead = getAttribAsValue(readFileElem, "before-read-expr");
            Value afterRead = getAttribAsValue(readFileElem, "after-read-expr");

            // Accepted values are rename, remove and nothing, which selects DO_NOTHING. Any other
            // non-empty value throws, and an empty or absent value leaves the current after-read
            // action unchanged.
            if (afterread != null && !afterread.Equals(""))
            {
                DeviceFile.AfterRead ar = DeviceFile.AfterRead.DO_NOTHING;
                if (afterread.Equals("rename"))
                {
                    ar = DeviceFile.AfterRead.RENAME;
                }
                else if (afterread.Equals("remove"))
                {
                    ar = DeviceFile.AfterRead.REMOVE;
                }
                else if (!afterread.Equals("nothing") && !afterread.Equals(""))
                {
                    throw new Exception("Unknown value '" + afterread + "'for attribute afterread");
                }
                readFile.setAfterRead(ar);
            }

            if (fileNameRead != null && !fileNameRead.Equals(""))
            {
                readFile.setFilenamePattern(fileNameRead);
            }

            if (lockfileRead != null && !lockfileRead.Equals(""))
            {
                readFile.setLockFilenamePattern(lockfileRead);
            }

            if (semaphorefileRead != null && !semaphorefileRead.Equals(""))
            {
                readFile.setSemaphoreFilenamePattern(semaphorefileRead);
            }

            if (charsetRead != null && !charsetRead.Equals(""))
            {
                readFile.setCharset(Encoding.GetEncoding(charsetRead));
            }

            if (rename != null && !rename.Equals(""))
            {
                readFile.setRenameToPattern(rename);
            }

            // Unlike pollinterval, zero is accepted here; only the -1 default for an absent
            // attribute is skipped.
            if (waitbeforeread >= 0)
            {
                readFile.setWaitBeforeRead(waitbeforeread);
            }

            // The path is tested only against null. The name, lock, semaphore, charset and rename
            // values are also skipped when they are empty.
            if (fpath != null)
            {
                readFile.setFilePathPattern(fpath);
            }

            // Expression values come from getAttribAsValue, which returns null for an absent or
            // empty attribute and throws for text it cannot parse.
            if (afterRead != null)
            {
                readFile.setAfterReadExpression(afterRead);
            }

            if (beforeRead != null)
            {
                readFile.setBeforeReadExpression(beforeRead);
            }

            _i ++;
        }

        // WriteFile
        XmlElement writeFileElement = (XmlElement)fileElement.SelectSingleNode("writefile");
        // Only the first writefile child is considered. Without one, the device's write settings
        // are left untouched.
        if (writeFileElement != null)
        {

            String fileNameWrite = XmlTools.safeGetAttribOrNull(writeFileElement, "name", false);
            String mode = XmlTools.safeGetAttribOrNull(writeFileElement, "writemode", false);
            String tempFileName = XmlTools.safeGetAttribOrNull(writeFileElement, "tempfilename", false);
            String lockfile = XmlTools.safeGetAttribOrNull(writeFileElement, "lockfile", false);
            String semaphorefile = XmlTools.safeGetAttribOrNull(writeFileElement, "semaphorefile", false);
            String charsetWrite = XmlTools.safeGetAttribOrNull(writeFileElement, "charset", false);
            fpath = XmlTools.safeGetAttribOrNull(writeFileElement, "path", false);
            Value beforeWrite = getAttribAsValue(writeFileElement, "before-write-expr");
            Value afterWrite = getAttribAsValue(writeFileElement, "after-write-expr");

            // If fileNameWrite is set and contains a path separate
            // it into a path and a filename
            if (fileNameWrite != null)
            {
                // Takes the later of the last slash and the last backslash. For the name
                // out/data/result.txt the separator is at index 8, giving the path out/data and
                // the file name result.txt. That path replaces any path attribute.
                int i = Math.Max(fileNameWrite.LastIndexOf("/"), fileNameWrite.LastIndexOf("\\"));
                if (i >= 0)
                {
                    fpath = fileNameWrite.Substring(0, i);
                    fileNameWrite = fileNameWrite.Substring(i + 1);
                }
            }

            // APPEND is the default. overwrite and tempfile select OVERWRITE and TEMP, while
            // append or an empty value keep APPEND. Anything else throws before any WriteFile is
            // created or changed.
            DeviceFile.WriteMode wm = DeviceFile.WriteMode.APPEND;

            if (mode != null)
            {
                if (mode.Equals("overwrite"))
                {
                    wm = DeviceFile.WriteMode.OVERWRITE;
                }
                else if (mode.Equals("tempfile"))
                {
                    wm = DeviceFile.WriteMode.TEMP;
                }
                else if (!mode.Equals("append") && !mode.Equals(""))
                {
                    throw new Exception("Unknown value '" + mode + "' for attribute writemode");
                }
            }

            // Always initialize a write file
            DeviceFile.WriteFile writeFile = deviceFile.getWriteFile();
            // An existing WriteFile is updated in place rather than replaced, so attributes not
            // given here keep their earlier values.
            if (writeFile == null)
            {
                writeFile = new DeviceFile.WriteFile();
                deviceFile.setWriteFile(writeFile);
            }

            if (fileNameWrite != null)
            {
                writeFile.setFilename(fileNameWrite);
            }

            // The mode is written only when the attribute is present, so an absent writemode keeps
            // an existing WriteFile's mode, while an empty one sets APPEND.
            if (mode != null)
            {
                writeFile.setWritemode(wm);
            }

            // The temp file, lock, semaphore and path values are tested only against null, whereas
            // the charset is also skipped when empty.
            if (tempFileName != null)
            {
                writeFile.setTempFilenamePattern(tempFileName);
            }

            if (lockfile != null)
            {
                writeFile.setLockFilename(lockfile);
            }

            if (semaphorefile != null)
            {
                writeFile.setSemaphoreFilenamePattern(semaphorefile);
            }

            if (fpath != null)
            {
                writeFile.setFilePathPattern(fpath);
            }

            if (charsetWrite != null && !charsetWrite.Equals(""))
            {
                writeFile.setCharset(Encoding.GetEncoding(charsetWrite));
            }

            if (beforeWrite != null)
            {
                writeFile.setBeforeWriteExpression(beforeWrite);
            }

            if (afterWrite != null)
            {
                writeFile.setAfterWriteExpression(afterWrite);
            }
        }
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="deviceSocket"></param>
    /// <param name="socketElement"></param>
    private void configureDeviceSocket(DeviceSocket deviceSocket, XmlElement socketElement)
    {
        // An empty ip leaves the host address unchanged.
        String ip = XmlTools.safeGetAttrib(socketElement, "ip", false);
        if (ip.Length > 0)
        {
            deviceSocket.setHostAddress(ip);
        }

        // A port of 0, which is the default for an absent attribute, or any negative value is
        // ignored.
        int port = XmlTools.safeGetIntegerAttrib(socketElement, "port", 0);
        if (port > 0)
        {
            deviceSocket.setPort(port);
        }

        // The presence check stops an absent server attribute from overwriting the current setting
        // with the fallback value passed to safeGetBooleanAttrib.
        if (XmlTools.safeGetAttribOrNull(socketElement, "server", false) != null)
        {
            bool server = XmlTools.safeGetBooleanAttrib(socketElement, "server", false);
            deviceSocket.setSocketServer(server);
        }

        int keepAlive = XmlTools.safeGetIntegerAttrib(socketElement, "keepalive", - 1);
        // Zero is a valid keepalive; only the -1 default for an absent attribute is skipped.
        if (keepAlive > - 1)
        {
            deviceSocket.setKeepAlive(keepAlive);
        }

        // Uses the same presence check as server, for the same reason.
        if (XmlTools.safeGetAttribOrNull(socketElement, "ignoredisconnect", false) != null)
        {
            bool ignoreDisconnect = XmlTools.safeGetBooleanAttrib(socketElement, "ignoredisconnect", false);
            deviceSocket.setIgnoreDisconnect(ignoreDisconnect);
        }
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="deviceSerial"></param>
    /// <param name="serialElement"></param>
    private void configureDeviceSerial(DeviceSerial deviceSerial, XmlElement serialElement)
    {
        // Port, baud rate and data bits are applied only when positive, with 0 as the default for
        // an absent attribute.
        int port = XmlTools.safeGetIntegerAttrib(serialElement, "port", 0);
        if (port > 0)
        {
            deviceSerial.setPort(port);
        }

        int baudrate = XmlTools.safeGetIntegerAttrib(serialElement, "baudrate", 0);
        if (baudrate > 0)
        {
            deviceSerial.setBaudrate(baudrate);
        }

        int databits = XmlTools.safeGetIntegerAttrib(serialElement, "databits", 0);
        if (databits > 0)
        {
            deviceSerial.setDataBits(databits);
        }

        // Parity, stop bits and handshake are passed to the device as raw text, with no checking
        // here beyond being non-empty.
        String parity = XmlTools.safeGetAttrib(serialElement, "parity", false);
        if (parity.Length > 0)
        {
            deviceSerial.setParity(parity);
        }

        String stopbits = XmlTools.safeGetAttrib(serialElement, "stopbits", false);
        if (stopbits.Length > 0)
        {
            deviceSerial.setStopBits(stopbits);
        }

        String handshake = XmlTools.safeGetAttrib(serialElement, "handshake", false);
        if (handshake.Length > 0)
        {
            deviceSerial.setHandshake(handshake);
        }
    }

    /// <summary>
    /// XmlElement.GetAttribute returns an empty string for a missing attribute, so absent and empty
    /// both give null, which callers treat as not configured.
    /// </summary>
    protected static Value getAttribAsValue(XmlElement element, String name)
    {
        String text = element.GetAttribute(name);
        if (text == null || text.Equals(""))
        {
            return null;
        }

        // A parse failure comes back as a ValueInvalid result. It is turned into a
        // LocalizedRuntimeException that names the attribute and the element.
        Value value = new ValueParser().parse(text);
        if (value is ValueInvalid)
        {
            throw new LocalizedRuntimeException(
                "AU-DX-E001",
                "Attribute {0} of Element {1} could not be parsed: {2}",
                name, element.Name,value);
        }
        return value;
    }
}
}

/*
 * Maps a device type name, compared case-insensitively, to a new serial, socket or file device. A
 * null name yields null, and any other name throws.
 */
namespace de.selvovio.aurelio.core.connectivity.device
{
using System;
/// <summary>
/// Liefert ein Device nach Typ
/// </summary>
public class DefaultDeviceFactory : DeviceFactory
{
    public Device createDevice(String type)
    {
        if (type == null)
        {
            return null;
        }
        if (type.Equals("serial", StringComparison.OrdinalIgnoreCase))
        {
            return new DeviceSerial();
        }
        if (type.Equals("socket", StringComparison.OrdinalIgnoreCase))
        {
            return new DeviceSocket();
        }
        if (type.Equals("file", StringComparison.OrdinalIgnoreCase))
        {
            return new DeviceFile();
        }
        // Unmatched names, including the empty string, end here.
        throw new Exception("Unkwnon Device type: " + type);
    }
}
}

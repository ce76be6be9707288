/*
 * Builds the high-level protocol named by a configuration type. Only freeform, compared
 * case-insensitively, is known; any other name throws, and the type must not be null.
 */
namespace de.selvovio.aurelio.core.connectivity.highlevel
{
using System;
using de.selvovio.aurelio.core.connectivity.highlevel.freeform;
/// <summary>
/// Creates HighLevelProtocol from the configuration (xml attribute 'type')
/// </summary>
public class DefaultHighLevelProtocolFactory : HighLevelProtocolFactory
{
    public HighLevelProtocol create(String type)
    {
        if (type.Equals("freeform", StringComparison.OrdinalIgnoreCase))
        {
            return new HighLevelProtocolFreeForm();
        }
        throw new Exception("Unknown HighLevelType " + type);
    }
}
}

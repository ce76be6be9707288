/*
 * Maps a protocol type name to a new low-level protocol object: "astm", "statemachine" and "none"
 * match ignoring case, so "ASTM" works too, while null or any other name throws.
 */
using System;

namespace de.selvovio.aurelio.core.connectivity.lowlevel
{
    public class DefaultLowLevelProtocolFactory : LowLevelProtocolFactory
    {
        public LowLevelProtocol createLowLevelProtocol(string type)
        {
            if (type == null)
            {
                throw new Exception("type cannot be null");
            }
            if (type.Equals("astm", StringComparison.OrdinalIgnoreCase))
            {
                return new LowLevelProtocolASTM();
            }
            else if (type.Equals("statemachine", StringComparison.OrdinalIgnoreCase))
            {
                return new LowLevelProtocolStateMachine();
            }
            else if (type.Equals("none", StringComparison.OrdinalIgnoreCase))
            {
                return new LowLevelProtocolNone();
            }
            else
            {
                // Every path either returns a new instance or throws, so callers never get null.
                throw new Exception("Unkwnon LowLevelProtocol type: " + type);
            }
        }
    }
}

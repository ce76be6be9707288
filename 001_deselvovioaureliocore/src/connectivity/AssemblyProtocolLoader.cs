/*
 * Turns a protocol name ending in ".dll" into a connection object. The assembly is loaded from
 * protocolDirectory. The first type in it that is assignable to BaseConnection is instantiated
 * through its parameterless constructor and given this loader. Any other name, a failed load, or
 * an assembly without such a type yields null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace de.selvovio.aurelio.core.connectivity
{
    public class AssemblyProtocolLoader : ProtocolLoader
    {
        public String protocolDirectory { get; set; }
        private Dictionary<String, Assembly> loadedProtocolAssemblies = new Dictionary<String, Assembly>();
        private static readonly log4net.ILog logger =
            log4net.LogManager.GetLogger(typeof (AssemblyProtocolLoader));

        public void load(BaseConnection intoConnection, String protocolName, string deviceType)
        {

        }

        public BaseConnection getConnection(String protocolName)
        {
            // The check ignores case, so "Proto.DLL" is accepted.
            if (!protocolName.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }
            Assembly assembly = getAssembly(protocolName);
            if (assembly == null)
            {
                return null;
            }

            // Types are taken in the order reflection returns them, so if an assembly holds
            // several connection types, only the first is used.
            foreach (var type in assembly.GetTypes())
            {

                if (typeof (BaseConnection).IsAssignableFrom(type))
                {
                    BaseConnection conn = (BaseConnection) Activator.CreateInstance(type);
                    conn.ProtocolLoader = this;
                    return conn;

                }
            }
            return null;

        }

        private Assembly getAssembly(String protocolName)
        {
            Assembly result;
            // The lookup key is lower-cased, while the path built below keeps the name's original
            // case.
            if (loadedProtocolAssemblies.TryGetValue(protocolName.ToLower(), out result))
            {
                return result;
            }
            string path = Path.Combine(protocolDirectory, protocolName);
            try
            {
                // A failed load is logged as a warning and becomes a null connection instead of an
                // exception.
                result = Assembly.LoadFrom(path);
            }
            catch (Exception e)
            {
                logger.Warn(e.Message);
                return null;
            }
            return result;
        }
    }
}

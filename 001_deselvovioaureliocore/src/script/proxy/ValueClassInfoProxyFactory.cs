using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.util.reflection;

namespace de.selvovio.aurelio.core.script.proxy{
    /// <summary>
    /// Factory class producing a proxy class for class info
    /// </summary>
    public interface ValueClassInfoProxyFactory{

        /// <summary>
        /// Creates a proxy class for the given class info
        /// </summary>
        /// <param name="classInfo">class info for which the proxy class will be created</param>
        /// <returns>value proxy class for the given class info</returns>
        Value makeValueClassInfoProxy(ClassInfo classInfo);
    }
}

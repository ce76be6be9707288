// Stand-in for Spring.NET's Spring.Context.IApplicationContext (Spring.NET is not served by NuGet):
// only the members that the backend's Program calls. Own code written from its callers.
using System;

namespace Spring.Context
{
    /// <summary>
    /// A container of named objects built from object definitions.
    /// </summary>
    public interface IApplicationContext : IDisposable
    {
        /// <summary>
        /// Returns the object defined under the given id.
        /// </summary>
        object GetObject(string name);
    }
}

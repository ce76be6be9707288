using System;

namespace de.selvovio.aurelio.core.util.reflection
{
    /// <summary>
    /// Denotes that a given property is the default property for the specified class
    /// </summary>
    public class DefaultPropertyAttribute : Attribute
    {
        /// <summary>
        /// The type for which the annotated property is the default.
        /// </summary>
        private System.Type type;

        public Type Type
        {
            get { return type; }
        }


        public DefaultPropertyAttribute(Type type)
        {
            this.type = type;
        }


    }
}

using System;

namespace de.selvovio.aurelio.core.util.reflection
{
    /// <summary>
    /// Used by DefaultRelationPolicy for determing relations. The attribute defines the source related class and property
    /// and is accessed from the target class' property.
    /// </summary>
    public class FormsRelationWithAttribute : Attribute
    {

        /// <summary>
        /// Class of the other side of the relation; has to equal that property's class exactly.
        /// </summary>
        private System.Type relatedType;
        /// <summary>
        /// Property name on the related class, matched without regard to case; null or empty means
        /// the relation is unidirectional.
        /// </summary>
        private String propertyName;
        public Type RelatedType
        {
            get { return relatedType; }
        }

        public String PropertyName
        {
            get { return propertyName; }
        }

        public FormsRelationWithAttribute(System.Type relatedType, String propertyName)
        {
            this.relatedType = relatedType;
            this.propertyName = propertyName;
        }

        /// <summary>
        /// Leaves both fields null, so the relation is treated as unidirectional.
        /// </summary>
        public FormsRelationWithAttribute()
        {

            relatedType = null;

            propertyName = null;
        }
    }
}

/*
 * Decides, from one XML element tree, whether an exporter should follow child links, parent links
 * and properties of an object. Each check finds the element named after the object's simple class
 * name anywhere under the root, then looks for a direct child element named after the related
 * class. Property checks also skip names ending in "ID" and the metadatastate property of
 * MetaData. If no element matches the object's class, child, parent and many-relation checks
 * return false.
 */
using System;
using System.Xml;
using System.Xml.XPath;

using de.selvovio.aurelio.core;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.util.reflection;
using de.selvovio.aurelio.core.mapping;
using de.selvovio.aurelio.core.exporter;

namespace de.selvovio.aurelio.core.exporter
{
    public class XmlExportDescriptor : ExportDescriptor 
	{
        private XmlElement rootElement;

        public XmlExportDescriptor(XmlElement rootelement)
        {
            rootElement = rootelement;
        }

        /// <summary>
        /// Searches depth-first in document order and checks the element itself before its
        /// children, so the first matching element wins when a class name appears more than once.
        /// </summary>
        private XmlElement findElement( XmlElement elRoot, String className ){
            if ( elRoot.Name.Equals(className) ) return elRoot;
            XmlElement found = null;
            foreach ( XmlElement element in elRoot.SelectNodes( "./*" ) ){
                found = findElement( element, className );
                if ( found != null ) return found;
            }
            return null;
        }
        
        /// <summary>beachtet rootelement= objet, child!=null</summary>
        public bool shouldExportChild(object o, Object child)
        {
            XmlElement el=null;
            // With no owning object, only the root itself counts: the child's simple type name
            // must equal the root element's name. The child must be non-null here.
            if ( o == null ) {
                return rootElement.Name.Equals( ReflectionUtil.getSimpleName(child.GetType()));
            }
            String className = ReflectionUtil.getSimpleName(o.GetType());
            
            el = findElement(rootElement, className);
            XmlElement childElement = null;
            if ( el != null )
                childElement = (XmlElement)el.SelectSingleNode( ReflectionUtil.getSimpleName(child.GetType()) );

            return (childElement != null);
        }

        public bool shouldProcessProperty(Object obj, PropertyInfo propertyInfo)
        {
            RelationInfo.RelationEnd relationend = propertyInfo.getRelationEnd();

            // For a property that is not a relation end, the name is upper-cased before the check,
            // so "customerId" becomes "CUSTOMERID" and is skipped.
            if(relationend == null ) {
                if ( propertyInfo.getName().ToUpperInvariant().EndsWith("ID") )
                    return false;
                if ( obj is MetaData && propertyInfo.getName().Equals("metadatastate") )
                    return false;
                return true;
            }
            // Single-valued relations are always processed, even when the descriptor has no
            // element for this class.
            if ( relationend.getCardinality() == RelationInfo.Cardinality.ONE ) return true;

            String className = ReflectionUtil.getSimpleName(obj.GetType());
            XmlElement el = findElement(rootElement, className);

            // Collection relations pass only if this class's element lists the related class as a
            // direct child. Any other cardinality, or a missing element, returns false.
            if ( el != null && 
                 relationend.getCardinality() == RelationInfo.Cardinality.MANY ) {

                Type srcClass=relationend.getRelatedClass();
                String srcClassName = ReflectionUtil.getSimpleName(srcClass);
                return (el.SelectSingleNode(srcClassName) != null);
            }
            return false;
        }
        
        /// <summary>parent != null</summary>
        public bool shouldExportParent(object o, Object parent)
        {
            // Uses the same lookup as shouldExportChild. Both the object and the parent must be
            // non-null.
            String className = ReflectionUtil.getSimpleName(o.GetType());
            XmlElement el = findElement(rootElement, className);
            XmlElement parentElement = null;
            if ( el != null )
                parentElement = (XmlElement)el.SelectSingleNode( ReflectionUtil.getSimpleName(parent.GetType()) );

            return (parentElement != null);
        }
    }

}

/*
 * Builds XmlExportDescriptor objects from an XML rule file and hands out the one that matches an
 * object's type. Setting the file name opens and parses the file, and the root element must be
 * <exports>. Each direct child of the root becomes a descriptor, keyed by that child's element
 * name. A lookup uses the simple type name of the object, or of the first item when a non-empty
 * collection is passed. Until a file or document has been loaded, every lookup returns null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using log4net;

using de.selvovio.aurelio.core;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.util.reflection;
using de.selvovio.aurelio.core.util.xml;
using de.selvovio.aurelio.core.exporter;


namespace de.selvovio.aurelio.core.exporter
{
    ///<summary>Bereitstellung exportconfiguration</summary>
    public class XmlExportDescriptorFactory : ExportDescriptorFactory 
	{
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(XmlExportDescriptorFactory));

        private String exportDescriptionFile;
        /// <summary>
        /// Later elements with the same name replace earlier entries, so the last one in the
        /// document is kept.
        /// </summary>
        private IDictionary<string, XmlExportDescriptor> exportDescriptors = new Dictionary<string, XmlExportDescriptor>();


	    private void loadConfiguration(Stream inputStream){		
	        XmlDocument document =null;
	        try{
	            log.Debug("Loading ExportConfiguration from stream " + inputStream);
	            document = XmlDocumentLoader.loadDocument(inputStream, null);
	        }catch(Exception e){
	            throw (e);
	        }
	        createDescriptorsFromDocument(document);
	    }



	    /// <summary> liest das xml-Dokument, das die Export-Regeln beschreibt.
	    /// Fuer jedes Kindelement des Wurzelelements wird ein Descriptor
	    /// unter dem Namen des Elements angelegt.
	    /// 
	    /// </summary>
	    /// <param name="document">Regel-Beschreibender DOM-Baum
	    /// </param>
        /// <exception cref="Exception">
        /// </exception>
	    public void createDescriptorsFromDocument(XmlDocument document){
	        // A null document and a root other than <exports> both raise a plain Exception before
	        // any descriptor is added.
	        if(document==null)throw(new Exception("parameter must not be null"));
	        XmlElement rootelement = document.DocumentElement;

            if (rootelement == null || !rootelement.Name.Equals("exports"))
                throw (new Exception("root-tag of XML-Document must be <exports>"));

            // Only direct child elements become descriptors, and each one's whole subtree is
            // passed along as that descriptor's root.
            foreach ( XmlElement el in rootelement.SelectNodes( "./*" ) ){
                XmlExportDescriptor dec = new XmlExportDescriptor(el);
                exportDescriptors[el.Name] = dec;
            }
	    }
	    
	    public String getExportDescriptionFile() {
		    return exportDescriptionFile;
	    }

	    public void setExportDescriptionFile(String exportDescriptionFile) {
            try
            {
                this.exportDescriptionFile = exportDescriptionFile;
                // The name is stored before the file is read, so the getter returns it even if
                // loading throws. The file is opened read-only and allows others to read it at the
                // same time.
                loadConfiguration(new System.IO.FileStream(exportDescriptionFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read));
            }
            catch (System.IO.FileNotFoundException e)
            {
                throw (e);
            }
	    }

	    public ExportDescriptor getExportDescriptorFor(Object o) {
            if ( o == null ) return null;
            // An empty collection is not unwrapped, so the collection's own type name is used for
            // the lookup.
            if ( o is ICollection ) {
                ICollection coll = (ICollection)o;
   
                if ( coll.Count > 0 ) {
                    o = CollectionUtil.getFirst( coll );
                }
            }
            XmlExportDescriptor desc;
            // When no descriptor matches the name, TryGetValue leaves desc null, and null is
            // returned.
            exportDescriptors.TryGetValue( ReflectionUtil.getSimpleName(o.GetType()),out desc );
		    return desc;
	    }


        /// <summary>
        /// Setting this property loads the file at once, just as calling setExportDescriptionFile
        /// does.
        /// </summary>
        public String ExportDescriptionFile
        {
            get { return getExportDescriptionFile(); }
            set { setExportDescriptionFile(value); }
        }
    }
}

/*
 * Turns an object graph into an XML document in two passes. doExport first walks from each root
 * through processObject and processRelatedObjects and collects every reachable object into one
 * ExportContext list. A parent that the descriptor declines to export in full is recorded as
 * key-only, and so are its own parents, through addParents. Each collected object then becomes one
 * child of <root>, and its id attribute is its position in that list. Relations are written as ref
 * elements that point to those positions. Key-only objects write only the properties of an
 * alternate key found by the KeyManager, so that manager must be set before such objects can
 * arise.
 */
namespace de.selvovio.aurelio.core.exporter {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Xml;

	using NHibernate;

	using log4net;


	using de.selvovio.aurelio.core.mapping;
	using ClassInfo = de.selvovio.aurelio.core.util.reflection.ClassInfo;
	using ClassInfoCache = de.selvovio.aurelio.core.util.reflection.ClassInfoCache;
	using PropertyInfo = de.selvovio.aurelio.core.util.reflection.PropertyInfo;
	using RelationInfo = de.selvovio.aurelio.core.util.reflection.RelationInfo;
	using ReflectionUtil = de.selvovio.aurelio.core.util.reflection.ReflectionUtil;
	using XmlTools = de.selvovio.aurelio.core.util.xml.XmlTools;
	using DateFormatter = de.selvovio.aurelio.core.util.DateFormatter;
	using de.selvovio.aurelio.core.workflow;

	public class XmlExporter : Exporter {
		private const string OBJECT_ID_ATTRIBUTE_NAME = "id";

		private const string REFERENCE_ENTITY_NAME    = "ref";

		private const string REFERENCE_ATTRIBUTE_NAME = "to";

		/// <summary>
		/// Written to the root element's version attribute.
		/// </summary>
		private const string EXPORT_FILE_FORMAT_VERSION = "2.0";

		/// <summary>
		/// The same pattern as the importer's DATE_FORMAT, so exported dates can be parsed back.
		/// </summary>
		private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

		/// <summary>
		/// Holds the objects collected for one export run, in the order they were found, with a
		/// key-only flag for each. An object's index in the list becomes its XML id.
		/// </summary>
		class ExportContext {

			public ExportContext(ExportDescriptor exportDescriptor) {
				this.exportDescriptor = exportDescriptor;
			}

			/// <summary>
			/// Returns true only when the object is added for the first time. On a repeat, a
			/// full-export request clears the key-only flag, but a key-only request never sets it
			/// back. So an object added key-only and later reached as a full export ends up
			/// exported in full.
			/// </summary>
			public bool addToExportObjects(object o, bool exportKeyOnly) {
				if (! exportObjects.Contains(o)) {
					exportObjects.Add(o);
					this.exportKeyOnly[o] = exportKeyOnly;
					return true;
				}
				
				if (! exportKeyOnly)
					this.exportKeyOnly[o] = false;

				return false; // object is already in list
			}

			public ExportDescriptor ExportDescriptor {
				get { return getExportDescriptor(); }
			}

			public ExportDescriptor getExportDescriptor() {
				return exportDescriptor;
			}

			/// <summary>
			/// An object that was never added yields false, the default that TryGetValue leaves in
			/// result.
			/// </summary>
			public bool getExportKeyOnly(object _object_) {
				bool result;
				exportKeyOnly.TryGetValue(_object_, out result);
				return result;
			}

			public IList<object> ExportObjects {
				get { return getExportObjects(); }
			}

			public IList<object> getExportObjects() {
				return exportObjects;
			}

			private ExportDescriptor exportDescriptor;

			private IDictionary<object, bool> exportKeyOnly = new Dictionary<object, bool>();

			private IList<object> exportObjects = new List<object>();
		}

		/// <summary>
		/// Throws on null or empty roots or a missing descriptor. The result is an XmlDocument
		/// returned as object.
		/// </summary>
		public object doExport(ICollection rootObjects, ExportDescriptor ed) {
			if (rootObjects == null || rootObjects.Count == 0) {
				throw new Exception("Nothing to export");
			}
			if (ed == null) {
				throw new Exception("No export descriptor given");
			}

			ExportContext exportContext = new ExportContext(ed);

			// collect all exported objects recursively into export
			String basePackageName = null;
			foreach (Object rootObject in rootObjects) {
				// initialize base root object namespace
				if (basePackageName == null)
					basePackageName = rootObject.GetType().Namespace;

				// A null parent asks the descriptor whether this object may be exported at top
				// level.
				if (ed.shouldExportChild(null, rootObject)) {
					log.Debug("Processing Root-object " + rootObject);
					processObject(rootObject, exportContext);
				}
			}

			// ..and build XML file from it
			XmlDocument xmlDocument = XmlTools.createDocument();
			{
				XmlElement rootElement = XmlTools.addElement(xmlDocument, "root");
				XmlTools.addAttribute(rootElement, "package", basePackageName);
				XmlTools.addAttribute(rootElement, "version", EXPORT_FILE_FORMAT_VERSION);

				// build export
				{
					IList<object> exportObjects = exportContext.getExportObjects();
					// Elements follow list order, so the ids written here match the indexes used
					// by ref elements.
					foreach (Object o in exportObjects) {
						bool exportKeyOnly = exportContext.getExportKeyOnly(o);
						ICollection<PropertyInfo> properties = null;
						ClassInfo classInfo = ClassInfoCache.getClassInfo(o.GetType());
						if (! exportKeyOnly) {
							properties = classInfo.getPropertyInfos().Values;
						} else {
							properties = getKeyProperties(o, classInfo);
						}
						addElementForObject(rootElement, o, properties, exportContext);
					}
					return xmlDocument;
				}
			}
		}

		/// <summary>
		/// Emits one element named after the object's simple class name. Each non-null simple
		/// property becomes a child element with the lower-cased property name and formatted text.
		/// Each relation becomes a child holding one ref per related object that was collected,
		/// while related objects outside the export list are skipped. Throws when nothing at all
		/// was written, for example when every property is null or filtered out.
		/// </summary>
		private XmlElement addElementForObject(XmlElement parentElement, Object o, ICollection<PropertyInfo> properties, ExportContext exportContext) {
			string name = ReflectionUtil.getSimpleName(o.GetType());
			XmlElement thisElement = XmlTools.addElement(parentElement, name);
			int id = exportContext.getExportObjects().IndexOf(o);
			XmlTools.addAttribute(thisElement, OBJECT_ID_ATTRIBUTE_NAME, Convert.ToString(id));

			bool exportedNoMember = true;
			foreach (PropertyInfo pi in properties) {
				if (! exportContext.getExportDescriptor().shouldProcessProperty(o, pi))
					continue;

				if (pi.getRelationEnd() == null) {
					// attribut 
					Object simpleValue = pi.getClassInfo().getProperty<object>(o, pi);
					if (simpleValue != null) {
						XmlElement attributeElement = XmlTools.addElement(thisElement, pi.getName().ToLower());
						XmlTools.addText(attributeElement, this.formatSimpleType(simpleValue));
						exportedNoMember = false;
					}
				} else {
					// relation
					ICollection relatedObjects = pi.getRelationEnd().getReferencedObjects(o);
					if (relatedObjects.Count > 0) {
						XmlElement relationElement = XmlTools.addElement(thisElement, pi.getName().ToLower());
						foreach (Object relatedObject in relatedObjects) {
							id = exportContext.getExportObjects().IndexOf(relatedObject);
							if (id >= 0) {
								XmlElement refElement = XmlTools.addElement(relationElement, REFERENCE_ENTITY_NAME);
								XmlTools.addAttribute(refElement, REFERENCE_ATTRIBUTE_NAME, Convert.ToString(id));
								exportedNoMember = false;
							}
						}
						// A relation whose targets were all outside the export list would
						// otherwise leave an empty tag.
						if (relationElement.SelectNodes("./*").Count == 0) {
							// no relation tags were exported ==> remove element
							XmlTools.removeElement(thisElement, relationElement);
						}
					}
				}
			}
			if (exportedNoMember) {
				throw new Exception("No members could be exported for object of class " + name);
			}
			return thisElement;
		}

		/// <summary>
		/// The class needs alternate keys registered under its full type name, and the object must
		/// yield a key with status KEY_COMPLETE; otherwise the method throws. findCompleteKey is
		/// called without a resolver or workflow context. The result lists the key's member
		/// properties in the key's own order.
		/// </summary>
		private ICollection<PropertyInfo> getKeyProperties(object o, ClassInfo classInfo) {
			KeyManager.AlternateKeys keys = keyManager.getAlternateKeysFor(classInfo.getClazz().FullName);
			IList<KeyManager.AlternateKey> alternateKeys = keys != null ? keys.getKeys() : null;
			if (alternateKeys == null || alternateKeys.Count == 0) {
				throw new Exception("No key defined for class " + ReflectionUtil.getSimpleName(o.GetType()));
			}
			KeyManager.CompleteKey completeKey = keyManager.findCompleteKey(o, (ObjectResolver)null, (WorkflowContext)null);
			if (completeKey == null || completeKey.getStatus() != KeyManager.CompleteKey.KeyStatus.KEY_COMPLETE) {
				throw new Exception("Could not find a complete key for object of class " + classInfo.getSimpleWrappedClassName());
			}

			KeyManager.AlternateKey foundKey = completeKey.getKey();
			ICollection<PropertyInfo> keyCollectionProperties = new List<PropertyInfo>() ;
			foreach (KeyManager.KeyField keyField in foundKey.getMembers()) {
				PropertyInfo propertyInfo = classInfo.getPropertyInfo(keyField.getFieldName());
				keyCollectionProperties.Add(propertyInfo);
			}
			return keyCollectionProperties;
		}

		/// <summary>
		/// Returns at once for null or already collected objects, which stops cycles. It follows
		/// only relation properties the descriptor accepts; simple values are read later, in
		/// addElementForObject.
		/// </summary>
		private void processObject(object obj, ExportContext exportContext) {
			if (obj == null || ! exportContext.addToExportObjects(obj, false)) {
				return;
			}

			ClassInfo ci = ClassInfoCache.getClassInfo(obj.GetType());
			ICollection<PropertyInfo> properties = ci.getPropertyInfos().Values;
			foreach (PropertyInfo pi in properties) {
				RelationInfo.RelationEnd rel = pi.getRelationEnd();
				if (rel != null && exportContext.getExportDescriptor().shouldProcessProperty(obj, pi)) {
					// Only take into account mapped relations
					object result = ci.getProperty<object>(obj, pi);
					if (result != null) {
						this.processRelatedObjects(obj, exportContext, rel, result);
					}
				}
			}
		}

		/// <summary>
		/// A single-valued end is treated as a parent. It is either exported in full, or recorded
		/// key-only together with its own parents. Any other cardinality is cast to ICollection,
		/// and each element is visited only if the descriptor accepts it as a child.
		/// </summary>
		private void processRelatedObjects(object obj, ExportContext exportContext, RelationInfo.RelationEnd relationEnd, object relatedObject) {
			if (relationEnd.getCardinality() == RelationInfo.Cardinality.ONE) {
				if (exportContext.getExportDescriptor().shouldExportParent(obj, relatedObject)) {
					this.processObject(relatedObject, exportContext);
				} else {
					exportContext.addToExportObjects(relatedObject, true);
					this.addParents(relatedObject, exportContext);
				}
			} else {
				ICollection enumx = (ICollection) relatedObject;
				foreach (Object o in enumx) {
					if (exportContext.getExportDescriptor().shouldExportChild(obj, o)) {
						this.processObject(o, exportContext);
					}
				}
			}
		}

		/// <summary>
		/// Follows only single-valued relations and ignores the descriptor. Each non-null target is
		/// added key-only, and its parents are added in turn.
		/// </summary>
		private void addParents(object o, ExportContext exportContext) {
			ClassInfo ci = ClassInfoCache.getClassInfo(o.GetType());
			ICollection<PropertyInfo> properties = ci.getPropertyInfos().Values;
			foreach (PropertyInfo pi in properties) {
				RelationInfo.RelationEnd rel = pi.getRelationEnd();
				if (rel != null && rel.getCardinality() == RelationInfo.Cardinality.ONE) {
					// Only Relationships to parent objects are considered
					object result = ci.getProperty<object>(o, pi);
					if (result != null) {
						exportContext.addToExportObjects(result, true);
						this.addParents(result, exportContext);
					}
				}
			}
		}

		/// <summary>
		/// Dates use DATE_FORMAT, and float, double and decimal use invariant formatting, so 1.5 is
		/// written "1.5" whatever the current culture. Other values use their own ToString.
		/// </summary>
		protected string formatSimpleType(object ret) {
			if (typeof(DateTime).IsAssignableFrom(ret.GetType())) {
				return DateFormatter.formatDateTime((DateTime) ret, DATE_FORMAT);
			} else if (typeof(float).IsAssignableFrom(ret.GetType())) {
				return ((float) ret).ToString(NumberFormatInfo.InvariantInfo);
			} else if (typeof(double).IsAssignableFrom(ret.GetType())) {
				return ((double) ret).ToString(NumberFormatInfo.InvariantInfo);
			} else if (typeof(decimal).IsAssignableFrom(ret.GetType())) {
				return ((decimal) ret).ToString(NumberFormatInfo.InvariantInfo);
			} else {
				return ret.ToString();
			}
		}

		public KeyManager getKeyManager() {
			return keyManager;
		}


		public KeyManager KeyManager {
			get {
				return getKeyManager();
			}
			set {
				setKeyManager(value);
			}
		}

		public void setKeyManager(KeyManager keyManager) {
			this.keyManager = keyManager;
		}

		/// <summary>
		/// Read only by getKeyProperties.
		/// </summary>
		private KeyManager keyManager;

		private static readonly ILog log = LogManager.GetLogger(typeof(XmlExporter));
	}

}

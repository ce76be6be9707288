/*
 * Rebuilds objects from XML in the layout the exporter writes. doImport makes two passes over the
 * children of <root>. The first creates one object per element, with its type named by the package
 * prefix plus the element name, and stores it under its id attribute. The second fills simple
 * properties, choosing among lang-tagged variants through compareLocale, and links relations by
 * resolving the ids in ref "to" attributes. It records each link as an edge in a Graph. That graph
 * then passes through an optional ObjectReplacer, and its nodes are saved to the current
 * NHibernate session if a factory is set, then returned.
 */
namespace de.selvovio.aurelio.core.importer {
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using System.Globalization;

	using NHibernate;
	
	using log4net;

	using de.selvovio.aurelio.core.mapping;
	using ClassInfo = de.selvovio.aurelio.core.util.reflection.ClassInfo;
	using ClassInfoCache = de.selvovio.aurelio.core.util.reflection.ClassInfoCache;
	using PropertyInfo = de.selvovio.aurelio.core.util.reflection.PropertyInfo;
	using RelationInfo = de.selvovio.aurelio.core.util.reflection.RelationInfo;
	using ReflectionUtil = de.selvovio.aurelio.core.util.reflection.ReflectionUtil;
	using GraphVizUtil = de.selvovio.aurelio.core.util.reflection.GraphVizUtil;
	using XmlTools = de.selvovio.aurelio.core.util.xml.XmlTools;
	using DateFormatter = de.selvovio.aurelio.core.util.DateFormatter;
	using de.selvovio.aurelio.core.util;

	public class XmlImporter : Importer {

		private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

		private const string OBJECT_ID_ATTRIBUTE_NAME = "id";

		private const string REFERENCE_ATTRIBUTE_NAME = "to";

		/// <summary>
		/// When non-empty, used instead of the root element's package attribute.
		/// </summary>
		private string overWritePackage = "";
		public string getOverWritePackage() {
			return overWritePackage;
		}

		public string OverWritePackage {
			get {
				return getOverWritePackage();
			}
			set {
				setOverWritePackage(value);
			}
		}

		public void setOverWritePackage(string overWritePackage) {
			this.overWritePackage = overWritePackage;
		}

		private ObjectReplacer<Graph> objectReplacer;
		/// <summary>
		/// Marks each created object as New.
		/// </summary>
		private MetaDataPolicy metaDataPolicy = new DefaultMetaDataPolicy();
		private ISessionFactory sessionFactory;
		/// <summary>
		/// When set, appended after a comma so that Type.GetType receives an assembly-qualified
		/// name.
		/// </summary>
		private string assemblyName;

		public string AssemblyName {
			get { return assemblyName; }
			set { assemblyName = value; }
		}

		/// <summary>
		/// This method will import all recognized data present in the given 
		/// object, creating the corresponding domain objects.
		/// </summary>
		/// <exception cref="Exception">
		/// Thrown if there are problems creating the domain objects.
		/// </exception>
		public IList<Object> doImport(Object o) {
			// With an empty locale, compareLocale scores an untagged value 1 and a tagged one 0,
			// so untagged text wins.
			return doImport(o, null, (string) null);
		}

		public IList<Object> doImport(Object o, Object contextObject, string localeName) {
			if (! (o is XmlDocument)) {
				throw new Exception("XmlImporter can only process XML Documents and not " + o);
			}

			if (localeName == null) {
				localeName = "";
			}

			XmlDocument doc = (XmlDocument) o;
			XmlElement root = doc.DocumentElement;
			if (root == null) {
				throw new Exception("Document is empty");
			}
			if (! root.Name.Equals("root")) {
				throw new Exception("Invalid XML file. Root tag must be <root>");
			}

			// determine package base
			string packageBase = overWritePackage;
			if (packageBase == null || packageBase.Equals("")) {
				packageBase = XmlTools.safeGetAttrib(root, "package", false);
			}
			// Ensures a trailing dot: "a.b" becomes "a.b.", so element Person resolves to
			// "a.b.Person". An empty base leaves the element name as the full type name.
			if (! packageBase.Equals("") && ! packageBase.EndsWith(".")) {
				packageBase = packageBase + ".";
			}

			Graph objects = new Graph();
			IDictionary<string,object> newObjects = new Dictionary<string, object>();

			// Stored under the key "context", so a ref with to="context" resolves to it. It is
			// also a graph node, so it is returned and saved like the imported objects.
			if (contextObject != null) {
				newObjects["context"] = contextObject;
				objects.addNode(contextObject);
			}

			// generate new objects
			{
				foreach (Object e in root.SelectNodes("./*")) {
					XmlElement objectElement = (XmlElement) e;
					string id = XmlTools.safeGetAttribOrNull(objectElement, OBJECT_ID_ATTRIBUTE_NAME, false);
					if (id == null) {
						throw new Exception("Malformed import file");
					}
					string className = packageBase + objectElement.Name;
					if (assemblyName != null) {
						className = className + "," + assemblyName;
					}
					object newObj;
					// Any failure, including an unknown type name, for which GetType returns null,
					// is reported as "Cannot instantiate".
					try {
						Type newObjType = Type.GetType(className);

						newObj = Activator.CreateInstance(newObjType);
						metaDataPolicy.setMetaDataState(newObj, MetaDataState.New);
					} catch (Exception) {
						throw new Exception("Cannot instantiate class " + className);
					}

					// A later element with the same id replaces the earlier one in the lookup, but
					// both stay graph nodes.
					newObjects[id] = newObj;
					objects.addNode(newObj);
				}
			}
			if (logger.IsDebugEnabled) {
				logger.Debug("XmlImporter created " + newObjects.Count + " objects in memory");
			}

			// initialize new objects with their data
			foreach (Object e in root.SelectNodes("./*")) {
				XmlElement objectElement = (XmlElement) e;
				string id = XmlTools.safeGetAttrib(objectElement, OBJECT_ID_ATTRIBUTE_NAME, false);
				object newObject;
				newObjects.TryGetValue(id, out newObject);
				ClassInfo newObjectCi = ClassInfoCache.getClassInfo(newObject.GetType());

				// For each simple property, the best locale score seen so far and its text.
				IDictionary<PropertyInfo, Pair<int, string>> original = new Dictionary<PropertyInfo, Pair<int, string>>();

				foreach (Object e2 in objectElement.SelectNodes("./*")) {
					XmlElement propertyElement = (XmlElement) e2;
					string propertyName = propertyElement.Name;
					PropertyInfo propertyInfo = newObjectCi.getPropertyInfo(propertyName);
					if (propertyInfo == null) {
						throw new Exception("Invalid import file. '" + propertyName + "' is not a property of class " + newObjectCi.getSimpleWrappedClassName());
					}

					if (propertyInfo.getRelationEnd() == null) {
						Pair<int, string> cur = null;
						original.TryGetValue(propertyInfo,out cur);

						string preferredLocale = XmlTools.safeGetAttribOrNull(propertyElement, "lang", true);
						if (preferredLocale == null)
							preferredLocale = "";
						int nd = compareLocale(localeName, preferredLocale);

						// Negative scores are dropped, and a value replaces another only if it
						// scores strictly higher, so on a tie the first element wins. Example with
						// locale "de-AT": lang "de-AT" scores 4, "de" 2, untagged 0, and "en" -99.
						if (nd >= 0 && (cur == null || cur.getFirst() < nd)) {
							original[propertyInfo] = new Pair<int, String>(nd, propertyElement.InnerText);
						}
					} else {
						IList<Object> values = getObjectsFromSubElements(propertyElement, newObjects);
						RelationInfo.RelationEnd relationEnd = propertyInfo.getRelationEnd();
						// A single-valued end must list exactly one ref.
						if (relationEnd.getCardinality() == RelationInfo.Cardinality.ONE && values.Count != 1) {
							throw new Exception("Malformed input file. property " + propertyName + " of class " + newObjectCi.getSimpleWrappedClassName() + " should reference exactly one other object. Found " + values.Count);
						}
						foreach (object refobj in values) {
							relationEnd.performRelation(newObject, refobj);
							objects.addEdge(newObject, propertyInfo, refobj);
							// The reverse edge is added only when the other end is mapped to a
							// property.
							if (relationEnd.getOtherEnd().getPropertyInfo() != null) {
								objects.addEdge(refobj, relationEnd.getOtherEnd().getPropertyInfo(), newObject);
							}
						}
					}
				}
				// Converted only after all elements are read, so only the chosen text is parsed. A
				// null result, for example an empty char, leaves the property unset.
				foreach (PropertyInfo currpinfo in original.Keys) {
					string ret = original[currpinfo].getSecond();
					Type preferredClass = currpinfo.getPropertyType();
					object convRet = convertStringToJavaObject(ret, preferredClass);
					if (convRet != null) {
						newObjectCi.setProperty<object>(newObject, currpinfo, convRet);
					}
				}
			}

			if (logger.IsDebugEnabled && newObjects.Count > 0) {
				string graph = GraphVizUtil.toGraphViz(newObjects.Values);
				logger.Debug(graph);
			}

			Graph importedObjects = null;
			if (objectReplacer != null) {
				// The replacer may swap nodes for existing objects; its second argument is passed
				// as null.
				importedObjects = objectReplacer.replaceExistingObjects(objects, null);
			} else {
				// no object-replacing-filter given ==> use importedRootObjects as they are
				importedObjects = objects;
			}

			// Every node, not only top-level objects, is saved and returned.
			IList<Object> roots = importedObjects.getNodes();
			if (sessionFactory != null) {
				ISession session = sessionFactory.GetCurrentSession();
				foreach (Object r in roots) {
					session.SaveOrUpdate(r);
				}
			}
			return roots;
		}

		/// <summary>
		/// Splits each tag on '-' and compares the language, then the dialect, case-sensitively.
		/// Both empty gives 1, one empty gives 0, and differing languages give -99. If either tag
		/// has no dialect the result is 2; equal dialects give 4 and differing ones -99. Parts
		/// after the second are ignored.
		/// </summary>
		private int compareLocale(string locale1, string locale2) {
			String[] p1 = locale1.Split('-');
			String[] p2 = locale2.Split('-');
			if (p1[0].Equals("") && p2[0].Equals("")) {
				return 1;
			} else if (p1[0].Equals("") || p2[0].Equals("")) {
				return 0;
			} else if (! p1[0].Equals(p2[0])) {
				return -99; // either invalid (-1), or no match at all
			}

			if (p1.Length == 1 || p2.Length == 1) {
				return 2; // dont care if the second one is defined or not
			}

			if (! p1[1].Equals(p2[1])) {
				return -99; // dialects are no match
			}
			return 4; // Full match
		}

		/// <summary>
		/// Each child element, whatever its name, needs a "to" attribute naming a known id; the
		/// order of the children is kept.
		/// </summary>
		private IList<Object> getObjectsFromSubElements(XmlElement propertyElement, IDictionary<string,object> newObjects) {
			IList<object> values = new List<object>();
			foreach (Object e in propertyElement.SelectNodes("./*")) {
				XmlElement refObjElement = (XmlElement) e;
				string refId = XmlTools.safeGetAttribOrNull(refObjElement, REFERENCE_ATTRIBUTE_NAME, false);
				if (refId == null) {
					throw new Exception("Malformed import file - invalid value for attribute ref");
				}
				object newObj;
				newObjects.TryGetValue(refId, out newObj);
				if (newObj == null) {
					throw new Exception("Malformed import file - attribute ref references non-existing object with id " + refId);
				}
				values.Add(newObj);
			}
			return values;
		}

		/// <summary>
		/// Matches the exact type or its nullable form. A bool is true only for "1" or "true" in
		/// any case, and a char takes the first character. Integer types parse with Convert's
		/// current-culture defaults. float uses invariant formatting, and decimal and double use
		/// "." as the separator. byte[] and unlisted types throw.
		/// </summary>
		private object convertStringToJavaObject(string text, Type preferredClass) {
			if (text == null) {
				return null;
			}
			object ret = null;
			if (preferredClass.Equals(typeof(bool)) || preferredClass.Equals(typeof(bool?))) {
				ret = text.Equals("1") || text.ToLower().Equals("true");
			} else if (preferredClass.Equals(typeof(string))) {
				ret = text;
			} else if (preferredClass.Equals(typeof(char)) || preferredClass.Equals(typeof(char?))) {
				if (text != null && text.Length > 0) {
					ret = Convert.ToChar(text[0]);
				}
			} else if (preferredClass.Equals(typeof(byte)) || preferredClass.Equals(typeof(byte?))) {
				ret = Convert.ToByte(text);
			} else if (preferredClass.Equals(typeof(sbyte)) || preferredClass.Equals(typeof(sbyte?))) {
				ret = Convert.ToSByte(text);
			} else if (preferredClass.Equals(typeof(short)) || preferredClass.Equals(typeof(short?))) {
				ret = Convert.ToInt16(text);
			} else if (preferredClass.Equals(typeof(ushort)) || preferredClass.Equals(typeof(ushort?))) {
				ret = Convert.ToUInt16(text);
			} else if (preferredClass.Equals(typeof(Int32)) || preferredClass.Equals(typeof(int?))) {
				ret = Convert.ToInt32(text);
			} else if (preferredClass.Equals(typeof(uint)) || preferredClass.Equals(typeof(uint?))) {
				ret = Convert.ToUInt32(text);
			} else if (preferredClass.Equals(typeof(long)) || preferredClass.Equals(typeof(long?))) {
				ret = Convert.ToInt64(text);
			} else if (preferredClass.Equals(typeof(ulong)) || preferredClass.Equals(typeof(ulong?))) {
				ret = Convert.ToUInt64(text);
			} else if (preferredClass.Equals(typeof(float)) || preferredClass.Equals(typeof(float?))) {
				ret = (float) (Convert.ToSingle(text, NumberFormatInfo.InvariantInfo));
			} else if (preferredClass.Equals(typeof(decimal)) || preferredClass.Equals(typeof(decimal?))) {
				NumberFormatInfo ni = new NumberFormatInfo();
				ni.NumberDecimalSeparator = ".";
				ret = Convert.ToDecimal(text,ni);
			} else if (preferredClass.Equals(typeof(double)) || preferredClass.Equals(typeof(double?))) {
				NumberFormatInfo ni = new NumberFormatInfo();
				ni.NumberDecimalSeparator = ".";
				ret = Convert.ToDouble(text, ni);
			} else if (preferredClass.Equals(typeof(DateTime)) || preferredClass.Equals(typeof(DateTime?))) {
				try {
					ret = DateFormatter.parseDateTime(text, DATE_FORMAT);
				} catch (FormatException e) {
					throw e;
				}
			} else if (preferredClass.Equals(typeof(byte[]))) {
				throw new Exception("Base64 Not yet supported");
			} else if (preferredClass.BaseType == typeof(Enum)) {
				ret = Enum.Parse(preferredClass, text);
			} else {
				throw new Exception("Cannot convert String '" + text + "' into object of class " + preferredClass.FullName);
			}
			return ret;
		}

		public ObjectReplacer<Graph> getObjectReplacer() {
			return objectReplacer;
		}

		public ObjectReplacer<Graph> ObjectReplacer {
			get {
				return getObjectReplacer();
			}
			set {
				setObjectReplacer(value);
			}
		} 

		public void setObjectReplacer(ObjectReplacer<Graph> objectReplacer) {
			this.objectReplacer = objectReplacer;
		}

		public MetaDataPolicy getMetaDataPolicy() {
			return metaDataPolicy;
		}

		public MetaDataPolicy MetaDataPolicy {
			get {
				return getMetaDataPolicy();
			}
			set {
				setMetaDataPolicy(value);
			}
		} 

		public void setMetaDataPolicy(MetaDataPolicy metaDataPolicy) {
			this.metaDataPolicy = metaDataPolicy;
		}

		
		public ISessionFactory getSessionFactory() {
			return sessionFactory;
		}

		public ISessionFactory SessionFactory {
			get {
				return getSessionFactory();
			}
			set {
				setSessionFactory(value);
			}
		}

		public void setSessionFactory(ISessionFactory sessionFactory) {
			this.sessionFactory = sessionFactory;
		}

		/// <summary>
		/// Shared by all instances; debug output includes a GraphViz dump of the created objects.
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(typeof(XmlImporter));
	}

}

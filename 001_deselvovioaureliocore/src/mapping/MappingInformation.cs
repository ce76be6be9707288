using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.parser;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.util.xml;
using log4net;

namespace de.selvovio.aurelio.core.mapping {

	/// <summary>
	/// This class represents the Mapping information. It can be read from an input
	/// stream, holding an XML mapping definition.
	/// </summary>
	public class MappingInformation
	{
		private readonly ILog logger = LogManager.GetLogger(typeof(MappingInformation));

		/// <summary>
		/// RecordInfos for received Records
		/// </summary>
		private readonly IDictionary<string, RecordInfo> receiveRecords   = new Dictionary<string, RecordInfo>();

		/// <summary>
		/// RecordInfos for sent records
		/// </summary>
		private readonly IDictionary<string, RecordInfo> sendRecords = new Dictionary<string, RecordInfo>();

		private         string defaultPackage  = "";
		private         string defaultAssembly = "";


		/// <summary>
		/// Get InputStream for reading the MappingSchema; This stream can be used
		/// for XML validation
		/// </summary>
		public static Stream getMappingSchemaStream()
		{
			// The resource name must match the embedded schema's manifest name exactly; otherwise
			// the returned stream is null.
			return typeof(MappingInformation).Assembly.GetManifestResourceStream("de.selvovio.aurelio.resources.xsd.MappingSchema.xsd");

		}


		/// <summary>
		/// Loads the mapping from a input stream
		/// </summary>
		/// <param name="f"> Stream which contains the mapping definition as textual XML. </param>
		public void load (Stream f)
		{
			// All failures, including schema validation and unresolvable types, are logged and
			// rethrown to the caller; records registered before the failure stay in place.
			try
			{
				XmlDocument doc = XmlDocumentLoader.loadDocument(f, getMappingSchemaStream());
				processDocument(doc);
			}
			catch (Exception e)
			{
				logger.Error(new LocalizedErrorMessage("AU-MI-E001", "Error reading mapping from {0}: {1}", f.ToString(),
				                                       e.Message));
				throw;
			}
		}

		protected void processDocument (XmlDocument document)
		{
			XmlElement root = document.DocumentElement;
			// This is only logged; processing continues, and a null root fails on the next line
			// with an exception that load catches and logs.
			if (root == null || !root.Name.Equals("root"))
			{
				logger.Error(new LocalizedErrorMessage("AU-MI-E002", "Root entity must be named <root>"));
			}
			// These must be set before any record is read, because every nested RecordObject is
			// built with them and resolves its type in the constructor.
			defaultPackage  = XmlTools.safeGetAttrib(root, "defaultpackage", false);
			defaultAssembly = XmlTools.safeGetAttrib(root, "defaultassembly", false);
			foreach (XmlElement recordElement in root.SelectNodes("record"))
			{
				string     recordName = XmlTools.safeGetAttrib(recordElement, "name", true);
				bool       genQuery   = XmlTools.safeGetBooleanAttrib(recordElement, "generalquery", false);
				RecordInfo recordInfo = new RecordInfo(recordName, genQuery);
				string     mode       = XmlTools.safeGetAttrib(recordElement, "mode", true);
				// The mode is matched by substring, so a value containing both words registers the
				// same RecordInfo instance as received and as sent. A later record with the same
				// name replaces an earlier one.
				if (mode.Contains("input"))
				{
					receiveRecords[recordName] = recordInfo;
				}
				if (mode.Contains("output"))
				{
					sendRecords[recordName] = recordInfo;
				}
				// The record element itself is read through an empty placeholder object, so the
				// members and objects directly under <record> land in this throwaway container;
				// only its single nested object is kept.
				RecordObject recordObject = new RecordObject("", "", "", "", true, false, "", true);
				readObject(recordElement, recordObject);
				// More than one top-level object aborts processing of this record and all
				// following ones, but records already registered above stay in the dictionaries,
				// this one without a record object.
				if (recordObject.getSubObjects().Count > 1)
				{
					logger.Error(new LocalizedErrorMessage("AU-MI-E003", "Only one <object> may be nested here"));
					return;
				}
				// With no nested object the record stays registered with a null record object.
				if (recordObject.getSubObjects().Count == 1)
				{
					recordInfo.setRecordObject(recordObject.getSubObjects()[0]);
				}
			}
		}

		/// <summary>
		/// Recursive: members of this element are added first, then each nested object is built,
		/// attached to the parent and filled in turn, so the tree mirrors the XML nesting.
		/// </summary>
		private void readObject (XmlElement recordElement, RecordObject parentRecordObject)
		{
			// handle nested member elements
			foreach (XmlElement memberElement in recordElement.SelectNodes("member"))
			{
				string name        = XmlTools.safeGetAttrib(memberElement, "name", true);
				string field       = XmlTools.safeGetAttrib(memberElement, "field", true);
				string format      = XmlTools.safeGetAttrib(memberElement, "format", true);
				// An absent or empty default attribute leaves the member's default value null.
				Value  defaultValue = safeGetValueAttrib(memberElement, "default", null);
				bool   ignoreInput = XmlTools.safeGetBooleanAttrib(memberElement, "ignoreinput", false);
				MemberObject member = new MemberObject(name, field, format, ignoreInput, defaultValue);
				parentRecordObject.addMember(member);
			}

			// handle nested object elements
			foreach (XmlElement objectElement in recordElement.SelectNodes("object"))
			{
				bool   everyInstanceNeedsOwnParent = XmlTools.safeGetBooleanAttrib(objectElement, "everyInstanceNeedsOwnParent", false);
				// createsParent and isOptional default to true when the attribute is absent,
				// everyInstanceNeedsOwnParent to false.
				bool   createsParent               = XmlTools.safeGetBooleanAttrib(objectElement, "createsParent", true);
				string simpleClassName             = XmlTools.safeGetAttrib(objectElement, "name", false);
				string propertyName                = XmlTools.safeGetAttrib(objectElement, "property", false);
				bool   optional                    = XmlTools.safeGetBooleanAttrib(objectElement, "isOptional", true);
				string orderBy                     = XmlTools.safeGetAttrib(objectElement, "orderBy", false);

				// The type is resolved here in the constructor, so an unknown class name throws
				// before the sub-object is attached.
				RecordObject subObject = new RecordObject(defaultPackage, defaultAssembly, simpleClassName, propertyName, optional, everyInstanceNeedsOwnParent, orderBy, createsParent);
				parentRecordObject.getSubObjects().Add(subObject);
				readObject(objectElement, subObject);
			}
		}


		/// <summary>
		/// Gets the set of received records defined in the Mapping
		/// </summary>
		/// <returns> Records that are received </returns>
		public IDictionary<string, RecordInfo> getReceiveRecords()
		{
			// The live dictionary is returned, so callers can change the mapping state.
			return receiveRecords;
		}


		/// <summary>
		/// Gets the set of send records defined in the Mapping
		/// </summary>
		/// <returns> Records that are sent </returns>
		public IDictionary<string, RecordInfo> getSendRecords()
		{
			return sendRecords;
		}


		/// <summary>
		/// Gets the default package name defined in the mapping
		/// </summary>
		/// <returns> Default package provided in the mapping </returns>
		public string getDefaultPackage()
		{
			return defaultPackage;
		}


		/// <summary>
		/// Read a Value from the Mapping. Mimics closely safeGetBooleanAttrib in XmlTools
		/// @returns defaultValue if attribute is not present 
		/// </summary>
		public static Value safeGetValueAttrib(XmlElement element, string attribute, Value defaultValue)
		{
			string tsource = XmlTools.safeGetAttrib(element, attribute, false);

			// An empty attribute value counts as absent and yields the supplied default; anything
			// else is handed to the value parser, whose errors propagate to the caller.
			if (tsource.Equals(""))
			{
				return defaultValue;
			}
			Scanner     scanner   = new Scanner(new StringReader(tsource));
			ValueParser parser    = new ValueParser();
			// The attribute name is passed to the parser, presumably as context for its messages.
			Value       dvalue = parser.parse(scanner, attribute);
			return dvalue;
		}

		public string DefaultPackage
		{
			get { return getDefaultPackage(); }
		}

		public IDictionary<string, RecordInfo> ReceiveRecords
		{
			get { return getReceiveRecords(); }
		}

		public IDictionary<string, RecordInfo> SendRecords
		{
			get { return getSendRecords(); }
		}

		/// <summary>
		/// This class represents an incoming or out-going Record element. It holds
		/// information about the message format. Other Record Specific parameters It
		/// can hold the information, if the Record is a GeneralQueryCommand or the
		/// Response to such a command.
		/// </summary>
		public class RecordInfo
		{
			private readonly string name;
			private readonly bool   generalQuery;
			/// <summary>
			/// Not readonly: set after construction, once the nested object of the record has been
			/// read.
			/// </summary>
			private          RecordObject   recordObject;

			/// <summary>
			/// Creates the RecordInfo for a given Record name
			/// </summary>
			/// <param name="recordName"> Name of the Record </param>
			/// <param name="generalQuery"></param>
			public RecordInfo(string recordName, bool generalQuery)
			{
				name             = recordName;
				this.generalQuery = generalQuery;
			}

			/// <summary>
			/// Sets the object structure mapped by this Record
			/// </summary>
			public void setRecordObject(RecordObject recordObject)
			{
				this.recordObject = recordObject;
			}

			/// <summary>
			/// Gets the object structure mapped by this Record
			/// </summary>
			/// <returns> The mapped record object </returns>
			public RecordObject getRecordObject()
			{
				return recordObject;
			}

			/// <summary>
			/// Gets the Record name
			/// </summary>
			/// <returns> Record name </returns>
			public string getName()
			{
				return name;
			}

			/// <summary>
			/// Gets the flag, that determines whether this Record is a general query
			/// Record or a response.
			/// </summary>
			/// <returns> true, if Record is a general query type </returns>
			public bool isGeneralQuery()
			{
				return generalQuery;
			}

			public bool IsGeneralQuery
			{
				get { return isGeneralQuery(); }
			}

			public string Name
			{
				get { return getName(); }
			}

			public RecordObject RecordObject
			{
				get { return getRecordObject(); }
				set { setRecordObject(value); }
			}
		}


		/// <summary>
		/// This class represents members of an Mapped object
		/// </summary>
		public class MemberObject
		{
			private readonly string name;
			private readonly string field;
			private readonly string format;
			private readonly bool ignoreInput;
			/// <summary>
			/// Mutable so the default can be replaced after parsing via setDefaultValue.
			/// </summary>
			private Value defaultValue;

			/// <summary>
			/// Construct the member object with a given name, field.
			/// </summary>
			/// <param name="name"> Name of the member </param>
			/// <param name="field"> Field that holds this member </param>
			/// <param name="format"> Format for reading field values into Objects </param>
			/// <param name="ignoreInput"></param>
			/// <param name="defaultValue"></param>
			public MemberObject(string name, string field, string format, bool ignoreInput, Value defaultValue)
			{
				this.name         = name;
				this.field        = field;
				this.format       = format;
				this.ignoreInput  = ignoreInput;
				this.defaultValue = defaultValue;
			}

			/// <summary>
			/// Gets the name of the member
			/// </summary>
			/// <returns> Name of the member </returns>
			public string getName()
			{
				return name;
			}

			/// <summary>
			/// Gets the field that holds this member's value.
			/// </summary>
			/// <returns> Wire representation of the member </returns>
			public string getField()
			{
				return field;
			}

			/// <summary>
			/// Gets the format describing how to parse the input data to
			/// types, that can be assigned to the member
			/// </summary>
			/// <returns> Format </returns>
			public string getFormat()
			{
				return format;
			}

			/// <summary>
			/// Gets whether this member has to be ignored in the input.
			/// </summary>
			/// <returns> true, if the member must be ignored. </returns>
			public bool isIgnoreInput()
			{
				return ignoreInput;
			}

			/// <summary>
			/// Gets the default value for this member
			/// </summary>
			/// <returns> Default value </returns>
			public Value getDefaultValue()
			{
				return defaultValue;
			}

			public Value DefaultValue
			{
				get { return getDefaultValue(); }
				set { setDefaultValue(value); }
			}

			public string Field
			{
				get { return getField(); }
			}

			public string Format
			{
				get { return getFormat(); }
			}

			public bool IsIgnoreInput
			{
				get { return isIgnoreInput(); }
			}

			public string Name
			{
				get { return getName(); }
			}

			/// Sets the default value
			public void setDefaultValue(Value defaultValue)
			{
				this.defaultValue = defaultValue;
			}
		}


		/// <summary>
		/// This class represents a structure element of a record.
		/// </summary>
		public class RecordObject
		{
			/// <summary>
			/// Filled after construction by readObject; the list is handed out directly and callers
			/// add to it.
			/// </summary>
			private readonly IList<MemberObject>  members    = new List<MemberObject>();
			private readonly IList<RecordObject>  subObjects = new List<RecordObject>();
			private readonly bool             optional;
			private readonly string           simpleClassName;
			private readonly string           propertyName;
			private readonly Type             objectClass;
			private readonly string           packageName;
			private readonly bool             everyInstanceNeedsOwnParent;
			private readonly bool             createsParent;
			private readonly string           assemblyName;
			private readonly string           orderBy;

			/// <summary>
			/// Constructs the record structure element
			/// </summary>
			/// <param name="packageName"> Package to use, if simpleClassName cannot be instantiated </param>
			/// <param name="simpleClassName"> Simple class name </param>
			/// <param name="propertyName"> Property to set at the parent Record/Object or List </param>
			/// <param name="optional"> Flag to indicate, that this object is optional </param>
			/// <param name="everyInstanceNeedsOwnParent"></param>
			/// <param name="orderBy"></param>
			/// <param name="createsParent"></param>
			/// <param name="assemblyName"></param>
			public RecordObject(string packageName, string assemblyName, string simpleClassName, string propertyName,
			                    bool optional, bool everyInstanceNeedsOwnParent, string orderBy, bool createsParent)
			{
				this.packageName                  = packageName;
				this.simpleClassName              = simpleClassName;
				this.propertyName                 = propertyName;
				this.optional                     = optional;
				this.everyInstanceNeedsOwnParent = everyInstanceNeedsOwnParent;
				this.orderBy                      = orderBy;
				this.createsParent                = createsParent;
				this.assemblyName                 = assemblyName;

				// create the object to be instantiated
				string className = packageName;
				// An empty package, or one already ending in "." or "$", is joined to the simple
				// name without an extra dot; otherwise a dot is inserted. Example: package "a.b"
				// and name "C" give "a.b.C", package "a.b$" and name "C" give "a.b$C".
				if (this.packageName.Equals("") || this.packageName.EndsWith(".") || this.packageName.EndsWith("$"))
				{
					className += this.simpleClassName;
				}
				else
				{
					className += "." + this.simpleClassName;
				}

				// Both package and simple name empty means a structural placeholder: no type is
				// looked up and objectClass stays null, so getSimpleClassName would throw on such
				// an object.
				if (!className.Equals(""))
				{
					Assembly ass = null;
					Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
					// Only assemblies already loaded into the current AppDomain are searched;
					// nothing is loaded here. If several share the name, the last one in the array
					// wins.
					foreach (Assembly assembly in assemblies)
					{
						if (assembly.GetName().Name.Equals(assemblyName))
						{
							ass = assembly;
						}
					}

					// A missing assembly and a missing type both end in the same exception, so a
					// mapping whose class cannot be resolved aborts reading of the whole document.
					if (ass == null || (objectClass = ass.GetType(className)) == null)
					{
						throw new Exception("Cannot find type " + className);
					}
				}
			}

			/// <summary>
			/// Gets the simple class name of the Object to create
			/// </summary>
			/// <returns> Simple class name of the mapped object </returns>
			public string getSimpleClassName()
			{
				return objectClass.Name;
			}

			/// <summary>
			/// Gets the Type representing the Object to be instantiated
			/// </summary>
			/// <returns> Type of the mapped object </returns>
			public Type getRecordObjectClass()
			{
				return objectClass;
			}

			/// <summary>
			/// Adds a Member to the collection of members
			/// </summary>
			/// <param name="member"> Member to add </param>
			public void addMember(MemberObject member)
			{
				members.Add(member);
			}

			/// <summary>
			/// Gets the list of members
			/// </summary>
			/// <returns> Members </returns>
			public IList<MemberObject> getMembers()
			{
				return members;
			}

			/// <summary>
			/// Gets the list of sub-objects for recursion
			/// </summary>
			/// <returns> All sub object mappings </returns>
			public IList<RecordObject> getSubObjects()
			{
				return subObjects;
			}

			/// <summary>
			/// Gets the flag that describes whether this record is an optional structure
			/// element. An optional structure element will not be mapped if it's not
			/// found in the input.
			/// </summary>
			/// <returns> true, if the object is optional in the received structure </returns>
			public bool isOptional()
			{
				return optional;
			}

			/// <summary>
			/// Gets the property name of the parent object, where the mapped object is to
			/// be assigned.
			/// </summary>
			/// <returns> The parent's property name </returns>
			public string getPropertyName()
			{
				return propertyName;
			}

			/// <summary>
			/// Gets the flag that says, if every mapped instance needs its own parent, or
			/// if one parent will suffice for all
			/// </summary>
			/// <returns> true, if every new instance needs a new parent </returns>
			public bool getEveryInstanceNeedsOwnParent()
			{
				return everyInstanceNeedsOwnParent;
			}

			/// <summary>
			/// Gets the <code>orderBy</code> attribute of this mapping. It is the
			/// property name of the sub object (if any), that determines the sort order
			/// of objects created.
			/// </summary>
			/// <returns> The property name or null if undefined </returns>
			public string getOrderBy()
			{
				return orderBy;
			}

			/// <summary>
			/// Gets the <code>createsParent</code> attribute
			/// </summary>
			/// <returns> The <code>createsParent</code> attribute </returns>
			public bool getCreatesParent()
			{
				return createsParent;
			}

			public bool IsCreatesParent
			{
				get { return getCreatesParent(); }
			}

			public bool IsEveryInstanceNeedsOwnParent
			{
				get { return getEveryInstanceNeedsOwnParent(); }
			}

			public bool IsOptional
			{
				get { return isOptional(); }
			}

			public IList<MemberObject> Members
			{
				get { return getMembers(); }
			}

			public string OrderBy
			{
				get { return getOrderBy(); }
			}

			public string PropertyName
			{
				get { return getPropertyName(); }
			}

			public Type RecordObjectClass
			{
				get { return getRecordObjectClass(); }
			}

			public string SimpleClassName
			{
				get { return getSimpleClassName(); }
			}

			public IList<RecordObject> SubObjects
			{
				get { return getSubObjects(); }
			}
		}
	}
}

/*
 * Holds the alternate-key definitions for each class, read from an XML file, and evaluates them
 * against objects. Each class name maps to an ordered list of alternate keys, and each key is an
 * ordered list of member fields, any of which may be optional. findCompleteKey reads the members
 * from an object, resolving referenced parents through an ObjectResolver, and reports whether a
 * key is complete, incomplete or blocked by a new parent. The resulting values drive the HQL built
 * by getQueryWhereClause and the string built by getKeyAsString. Setting the definitions file
 * replaces the whole map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using log4net;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.util.reflection;
using de.selvovio.aurelio.core.util.xml;
using de.selvovio.aurelio.core.workflow;


namespace de.selvovio.aurelio.core.mapping {

	public class KeyManager {

		/// <summary>
		/// One member of an alternate key. The field name is used both to read the object's
		/// property and as the HQL property path after the alias.
		/// </summary>
		public class KeyField {

            private string fieldName;
			private Boolean optional;
	
			public KeyField() {}
				
			public KeyField(string fieldName, Boolean optional) {
				this.fieldName = fieldName;
				this.optional = optional;
			}
	
	
			public String getFieldName() {
				return fieldName;
			}
	
			public void setFieldName(String fieldName) {
				this.fieldName = fieldName;
			}
	
			public Boolean isOptional() {
				return optional;
			}
	
			public void setOptional(Boolean isOptional) {
				optional = isOptional;
			}

            public String FieldName
            {
                get { return getFieldName();}
				set { setFieldName(value); }
            }

            public Boolean IsOptional
            {
                get { return isOptional(); }
				set { setOptional(value); }
            }
        }
	
	
	
		/// <summary>
		/// A named set of member fields that identifies an object of one class. unique defaults to
		/// true, and orderBy defaults to the empty string, which turns ordering off.
		/// </summary>
		public class AlternateKey {
	
			private String name = "";
			
			private IList<KeyField> members = new List<KeyField>();
			private Boolean unique = true;
			private String orderBy="";
			
			public AlternateKey() {}
	
			public AlternateKey(String name, Boolean unique, String sOrderBy) {
				logger.Debug("Creating Alternate Key "+name+" (unique="+unique+", orderBy='"+sOrderBy+"')");
				this.name=name;
				this.unique = unique;
				if (sOrderBy!=null) orderBy=sOrderBy;
			}
			
			public AlternateKey(String name) {
				logger.Debug("Creating Alternate Key "+name+" (unique=true, orderBy='')");
				this.name=name;
			}
	
			public IList<KeyField> getMembers() {
				return members;
			}
			public void addMember(String fieldName) {
				logger.Debug("Adding member "+fieldName+" (optional=false) to key "+getName());
				addMember(fieldName, false);
			}
			
			public void addMember(String fieldName, Boolean isOptional) {
				logger.Debug("Adding member "+fieldName+" (optional="+isOptional+") to key "+getName());
				KeyField k = new KeyField(fieldName, isOptional);
				members.Add(k);
			}
			
			public int size() {
				return members.Count;
			}
			
			public KeyField get(int index) {
				return members[index];
			}
	
			/// <summary>
			/// keyValues must hold one entry per member, in member order, as findCompleteKey
			/// produces them. A null entry becomes "is NULL" instead of a placeholder. For alias Q,
			/// members a and b, and values {5, null}, the result is " WHERE Q.a=? AND Q.b is NULL".
			/// </summary>
			public string getQueryWhereClause(string objectAs, IList<object> keyValues) {
				StringBuilder result = new StringBuilder(" WHERE ");
				
				for(int i=0; i<members.Count; i++) {
					if (i!=0) result.Append(" AND ");
					
					result.Append(objectAs+"."+formatAsPropertyName(members[i]));
					if (keyValues[i]!=null) {
						result.Append("=?");
					} else {
						result.Append(" is NULL");
					}
				}
				
				return result.ToString();
			}
			
			private string formatAsPropertyName(KeyField k) {
				if (k==null) return "";

				String s = k.getFieldName();
				return s;
			}
			
			public Boolean isUnique() {
				return unique;
			}
	
			public String getName() 
			{	return name;}
			
			public void setName(String n) 
			{	name = n;}

			public String getOrderBy() {
                return orderBy;
            }

            public void setMembers(IList<KeyField> members) {
                this.members = members;
            }

            public Boolean IsUnique
            {
                get { return isUnique(); }
            }

            public IList<KeyField> Members
            {
                get { return getMembers(); }
                set { setMembers(value); }
            }

            public String Name
            {
                get { return getName(); }
            	set { setName(value); }
            }

            public String OrderBy
            {
                get { return getOrderBy(); }
            }
        }
	
	
	
		/// <summary>
		/// Ordered list of a class's alternate keys. findCompleteKey tries them in list order,
		/// which after loadKeys is the order of the file.
		/// </summary>
		public class AlternateKeys {
	
			private IList<AlternateKey> keys = new List<AlternateKey>();
	
			public AlternateKeys() {
			}
	
			public IList<AlternateKey> getKeys() {
				return keys;
			}
			public void addAlternateKey(AlternateKey k) {
				keys.Add(k);
			}
			public int size() {
				return keys.Count;
			}
			public AlternateKey get(int index) {
				return keys[index];
			}

            public void setKeys(IList<AlternateKey> keys) {
                this.keys = keys;
            }

            public IList<AlternateKey> Keys
            {
                get { return getKeys(); }
                set { setKeys(value); }
            }
        }
	
	
		/// <summary>
		/// The outcome of evaluating a key against an object: the status, the alternate key used,
		/// and its values in member order. The key and values stay unset when a required member was
		/// missing.
		/// </summary>
		public class CompleteKey {
	
			public enum KeyStatus {
				NONE, KEY_COMPLETE, KEY_NOT_COMPLETE, PARENT_IS_NEW
			}
	
			private KeyStatus status;
			private IList<object> keyValues; 
			private AlternateKey key;
	
			public CompleteKey(KeyStatus status) {
				this.status = status;
			}

			/**
			 * @param status The status to set.
			 */
			public void setStatus(KeyStatus status) {
				this.status = status;
			}

			/**
			 * @return Returns the status.
			 */
			public KeyStatus getStatus() {
				return status;
			}

			public IList<object> getKeyValues() 
			{	return keyValues;}
			
			public AlternateKey getKey() 
			{ return key;}

			public void setKey(AlternateKey key) 
			{	this.key = key;}
	
			public void setKeyValues(IList<object> keyValues) 
			{	this.keyValues = keyValues;}

            public AlternateKey Key
            {
                get { return getKey(); }
				set { setKey(value); }
            }

            public IList<object> KeyValues
            {
                get { return getKeyValues(); }
			    set { setKeyValues(value); }
            }

            public KeyStatus Status
            {
                get { return getStatus(); }
                set { setStatus(value); }
            }
        }



		private static ILog logger = LogManager.GetLogger(typeof(KeyManager));
		private string defaultPackage = "";
		/// <summary>
		/// Keyed by full class name, meaning defaultpackage plus the class element's name
		/// attribute. findCompleteKey looks entries up by the runtime type's FullName, so the two
		/// must match exactly.
		/// </summary>
		private IDictionary<String, AlternateKeys> keyMap = new Dictionary<String, AlternateKeys>();
		private String keyDefinitonsFile;

		
		public AlternateKeys getAlternateKeysFor(String className) {
			AlternateKeys result;
			keyMap.TryGetValue(className, out result);
			return result;
		}	
		
		public void addAlternateKeysFor(String className, AlternateKeys k) {
			logger.Debug("Adding Alternate keys for Class "+className);
			keyMap[className]=k;
		}
		
		
		/// <summary>
		/// Creates the class's list on first use and then appends, so several key elements for one
		/// class accumulate in order.
		/// </summary>
		public void addAlternateKeyFor(String className, AlternateKey k) {
			AlternateKeys v;
			keyMap.TryGetValue(className, out v);
			if (v==null) {
				v = new AlternateKeys();
				addAlternateKeysFor(className, v);
			}
			v.addAlternateKey(k);
			logger.Debug("Adding Alternate key "+k.getName()+" for Class "+className);
		}
		
		/// <summary>
		/// Expects a keys root with a defaultpackage attribute, class children with name, key
		/// children with type, orderBy and isUnique, and member children with name and isOptional.
		/// Any error, including a wrong root tag, surfaces as AU-KM-E002 wrapping the cause.
		/// Entries added before the failure stay in the map.
		/// </summary>
		public void loadKeys(Stream _in_)	{
			
			try {
					XmlDocument doc = XmlDocumentLoader.loadDocument(_in_, null);
					XmlElement rootElement = doc.DocumentElement;
					if (!rootElement.Name.Equals("keys")) {
						throw new LocalizedRuntimeException("AU-KM-E001", "Invalid XML file. Root-tag must be <keys>");
					}
					
					defaultPackage = XmlTools.safeGetAttrib(rootElement, "defaultpackage", false);
					// A package "a.b" becomes "a.b.". A package ending in '.' or '$' is used as
					// given, and an empty one leaves class names unprefixed.
					if (!defaultPackage.Equals("") && !defaultPackage.EndsWith(".") && !defaultPackage.EndsWith("$")) {
						defaultPackage = defaultPackage + ".";
					}
					
					foreach (object clNode in rootElement.SelectNodes("class")) {
							XmlElement clElem = (XmlElement) clNode;
							string className = defaultPackage + clElem.GetAttribute("name");

						foreach(object keyNode in clElem.SelectNodes("key")) {
								XmlElement keyElem = (XmlElement) keyNode;
								string keyName = keyElem.GetAttribute("type");
								string orderBy = keyElem.GetAttribute("orderBy");
								string strUnique = keyElem.GetAttribute("isUnique");
								
								// GetAttribute returns an empty string for an absent attribute. So
								// a key is unique unless isUnique is exactly "false", and a
								// missing orderBy is stored as "".
								Boolean unique = true;
								if (strUnique!=null && strUnique.Equals("false")) {
									unique=false;
								}
								AlternateKey ak = new AlternateKey(keyName,unique, orderBy);

								// The key is registered before its members are added. This works
								// because the map holds the same AlternateKey instance that
								// addMember fills afterwards.
								addAlternateKeyFor(className, ak);
								
								foreach (object keyMemberNode in keyElem.SelectNodes("member")) {
									XmlElement keyMemberElem = (XmlElement) keyMemberNode;
									string memberName = keyMemberElem.GetAttribute("name");

									string strOptional = keyMemberElem.GetAttribute("isOptional");
									Boolean optional = false;
									// Only the exact text "true" makes a member optional.
									if (strOptional!=null && strOptional.Equals("true")) {
										optional=true;
									}

									ak.addMember(memberName, optional);							
								}						
						}		
					}
			}
			catch(Exception e) {
				throw new LocalizedRuntimeException("AU-KM-E002", "Error loading key definition: {0}", e);
			}
			logger.Debug("Finished Reading Key-Definitions from file ");
		}
 	
		public KeyManager() {}
	
		public string getKeyDefinitonsFile() {
			return keyDefinitonsFile;
		}

		public void setKeyDefinitonsFile(string keyDefinitonsFile) {
			try	{
				this.keyDefinitonsFile = keyDefinitonsFile;	
				// The map is emptied before reading, so a later definitions file fully replaces
				// the earlier one instead of merging with it.
				keyMap.Clear();
				using (FileStream stream = new FileStream(keyDefinitonsFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.Read)) {
					loadKeys(stream);
				}
			}
			catch (FileNotFoundException e) {
				throw e;			
			}
		}

        public IDictionary<String, AlternateKeys> getKeyMap() {
			return keyMap;
		}

		public void setKeyMap(IDictionary<string, AlternateKeys>  keyMap) {
			this.keyMap = keyMap;
		}




		/// <summary>
		/// Tries the class's keys in order and returns the first complete one. If none is complete,
		/// it returns the last key whose only problem was a new parent, with status PARENT_IS_NEW.
		/// Otherwise it returns a fresh KEY_NOT_COMPLETE result without key or values. A class with
		/// no entry throws AU-KM-E003.
		/// </summary>
		public CompleteKey findCompleteKey(Object o, ObjectResolver objectResolver, WorkflowContext workflowContext) {
			ClassInfo ci = ClassInfoCache.getClassInfo(o.GetType());
	
			AlternateKeys kg = getAlternateKeysFor(  ci.getClazz().FullName);
			
			if (kg==null) {
				throw new LocalizedRuntimeException("AU-KM-E003", "No keys defined for class {0}", o.GetType());
			}
			CompleteKey latestCompleteKey = new CompleteKey(CompleteKey.KeyStatus.KEY_NOT_COMPLETE);
			IList<AlternateKey> keys = kg.getKeys();
			foreach(AlternateKey akListEntry in keys) {
				CompleteKey key = findCompleteKey(akListEntry, o, objectResolver, workflowContext);
	
				if (key.getStatus() == CompleteKey.KeyStatus.KEY_COMPLETE) {
					return key;
				}
				else {
					if (key.getStatus() == CompleteKey.KeyStatus.PARENT_IS_NEW) {
						latestCompleteKey = key;
					}
				}
			}
	
			return latestCompleteKey;
	
		}

		/**
		 * 
		 * @param k alternate Key
		 * @param o object to resolve
		 * @param objectResolver instance of Objectresolver to retrieve from PersistenceStore 
		 * @return CompleteKey
		 */

		private CompleteKey findCompleteKey(AlternateKey k, Object o, ObjectResolver objectResolver, WorkflowContext workflowContext) {

			// Collects one value per member, in order. A missing required member ends the
			// evaluation at once with KEY_NOT_COMPLETE, while a missing optional member
			// contributes null. A single-valued reference without an id is resolved through
			// objectResolver and replaced by the existing object when one is found. If it still
			// has no id, the status becomes PARENT_IS_NEW, but collection continues, so the key
			// and values are still set. With a null objectResolver no resolution happens, so
			// PARENT_IS_NEW cannot arise.
			ClassInfo classInfo = ClassInfoCache.getClassInfo(o.GetType());

			CompleteKey result = new CompleteKey(CompleteKey.KeyStatus.KEY_COMPLETE);

			IList<object> keyValues = new List<object>();
	
			foreach(KeyField fieldName in k.getMembers()) {
				
				Object value = classInfo.getProperty<Object>(o, fieldName.getFieldName());
	
				if (value!=null) {
					// The relation end is looked up from the value's runtime type, not from the
					// member name.
					RelationInfo.RelationEnd relationEnd = classInfo.getRelationEnd(value.GetType(), null);

					if (relationEnd!=null && relationEnd.getCardinality()==RelationInfo.Cardinality.ONE) {
						ClassInfo valueInfo = ClassInfoCache.getClassInfo(value.GetType());
						long id = valueInfo.getPrimaryKeyValue(value);
			
				
						if (id==0 && objectResolver!=null) { //try find existing
							value  = objectResolver.getExistingObject(value, objectResolver, value, workflowContext);
							id = valueInfo.getPrimaryKeyValue(value);
							if (id==0) {
								if (logger.IsDebugEnabled) {
									logger.Debug("Parent of this "+o.GetType().Name+" referenced by key "+k.getName()+" is new. considering this object a new also");
								}
								result.setStatus(CompleteKey.KeyStatus.PARENT_IS_NEW);
							}
						}
					}
					// The resolved object is stored instead of the received one, so the query
					// binds the persisted parent.
					keyValues.Add(value);
				}
				else {
					if (fieldName.isOptional()) {
						keyValues.Add(null);
					}
					else {
						result.setStatus(CompleteKey.KeyStatus.KEY_NOT_COMPLETE);
						return result;
					}
				}
			}
				
			result.setKey(k);
			result.setKeyValues(keyValues);
			if (logger.IsDebugEnabled) {
				logger.Debug("Found complete key "+k.getName()+" for object of class "+o.GetType().Name);
			}
			return result;
		}
		
		/// <summary>
		/// Builds a string identity: the wrapped simple class name and a colon, then each value
		/// followed by "|". Values of relation members are replaced by their own key string wrapped
		/// in "&gt;" and "&lt;". For example, with names Order and Customer, values {a customer
		/// keyed "C1", 42} give "Order:&gt;Customer:C1|&lt;42|". A null value leaves just "|". Only
		/// KEY_NOT_COMPLETE is rejected, so a PARENT_IS_NEW key still yields a string. Referenced
		/// keys are computed without a resolver, and if one of them is incomplete the whole result
		/// is null.
		/// </summary>
		public string getKeyAsString(Object o, CompleteKey completeKey, WorkflowContext workflowContext) {
			if (completeKey.getStatus() == CompleteKey.KeyStatus.KEY_NOT_COMPLETE) return null;
			
			ClassInfo classInfo = ClassInfoCache.getClassInfo(o.GetType());
	
			StringBuilder sb = new StringBuilder();
			sb.Append(classInfo.getSimpleWrappedClassName()).Append(":");
			int i=0;
			foreach(object value in completeKey.getKeyValues()) {
				PropertyInfo pi = classInfo.getPropertyInfo(completeKey.getKey().get(i).getFieldName());
				if (value!=null && pi.getRelationEnd()!=null) {
					CompleteKey valueKey = findCompleteKey(value, null, workflowContext);
					if (valueKey.getStatus() == CompleteKey.KeyStatus.KEY_NOT_COMPLETE)
						return null;

					string valueKeyString = getKeyAsString(value, valueKey, workflowContext);
					
					sb.Append(">").Append(valueKeyString).Append("<");
				}
				else {
					sb.Append(value).Append("|");
				}
				i++;
			}
			
			String result = sb.ToString();
			return result;
		}

		public string KeyDefinitonsFile
		{
			get { return getKeyDefinitonsFile(); }
			set { setKeyDefinitonsFile(value); }
		}
		  

		public IDictionary<String, AlternateKeys>  KeyMap
		{
			get { return getKeyMap(); }
			set {  setKeyMap(value); }
		}
	}
}

/*
 * Converts between object graphs and flat dictionaries of script Values keyed by field name,
 * driven by the send and receive records of a MappingInformation. objectsToMap picks a send record
 * for an object or collection and walks its members and sub-objects through objectToMap,
 * objectMembersToMap and processMember. A stack of (index, count) positions folds values found
 * inside collections into nested ValueLists. mapToObjects goes the other way for a receive record:
 * estimateCount works out how many instances each record object needs, createInstances builds and
 * links them through setMember and setRelation, and the configured ObjectReplacer then resolves
 * the resulting Graph. objectReplacer has no default and must be set before mapToObjects runs,
 * while metaDataPolicy defaults to DefaultMetaDataPolicy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.util.reflection;
using de.selvovio.aurelio.core.workflow;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.proxy;
using de.selvovio.compatibility.collections;

namespace de.selvovio.aurelio.core.mapping
{
	/// <summary>
	/// The only fields are the logger, metaDataPolicy and objectReplacer, so separate calls share
	/// nothing but those two configurable collaborators.
	/// </summary>
	public class MappingService	{
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(MappingService));

        /// <summary>
        /// Accepts a single object, a collection of objects, or a dictionary that is already
        /// mapped. Returns an empty map, rather than throwing, when there is nothing to map or no
        /// record matches by class. It throws only when a named record is missing or does not fit
        /// the object's class.
        /// </summary>
        public IDictionary<String, Value> objectsToMap(Object _object_, String recordName, MappingInformation mapInfo,
                                                   MappingFilter mappingFilter)
        {
            // An input that already is a field map is passed through as the same instance, so the
            // caller may get back the very dictionary it handed in.
            if (_object_ is IDictionary<String,Value>)
            {
                return (IDictionary<String, Value>) _object_;
            }
            IDictionary<String, Value> map = new Dictionary<String, Value>();

            if (_object_ == null)
            {
                return map;
            }

            // The filter is asked about the whole input here, and objectToMap asks it again about
            // each element of a collection.
            if (mappingFilter != null && !mappingFilter.shouldProcessObject(_object_))
            {
                return map;
            }

            MappingInformation.RecordInfo recordInfo = null;
            System.Type clazz;
            // For a collection, only the first element's type is used to choose the record, so all
            // elements are expected to share that class. An empty collection yields an empty map.
            if (_object_ is System.Collections.ICollection)
            {
                if (((System.Collections.ICollection)_object_).Count == 0)
                {
                    return map;
                }
                Object obj = CollectionUtil.getFirst((System.Collections.ICollection)_object_);
                clazz = obj.GetType();
            }
            else
            {
                clazz = _object_.GetType();
            }

            // Named lookups go through getRecordInfo, so prefixed names such as "answer…" or
            // "empty…" also resolve to their base record.
            if (recordName != null && !recordName.Equals(""))
            {
                recordInfo = getRecordInfo(recordName, mapInfo.getSendRecords());
                if (recordInfo == null)
                {
                    throw (new System.Exception("No Mapping information for record " + recordName + " found"));
                }
				// IsAssignableFrom accepts the record class itself or any subclass of it. Any
				// other class is rejected with an exception.
				if (!recordInfo.getRecordObject().getRecordObjectClass().IsAssignableFrom(clazz))
                {
                    throw (new System.Exception("Class of given object (" + _object_.GetType() + ")" + "does not match class of recordInfo (" + recordInfo.getRecordObject().getRecordObjectClass() + ")"));
                }
            }
            else
            {
                // Without a name, the first send record whose class accepts the object wins, in
                // the iteration order of the send records' dictionary.
                foreach (MappingInformation.RecordInfo info in mapInfo.getSendRecords().Values)
                {
                    if (info.getRecordObject().getRecordObjectClass().IsAssignableFrom(clazz))
                    {
                        recordInfo = info;
                        break;
                    }
                }
            }
            if (recordInfo == null)
            {
                return map;
            }

            MappingInformation.RecordObject rootObject = recordInfo.getRecordObject();
            // The position stack starts empty, so the fields of a single root object are stored as
            // plain scalars. Only collections push positions onto it.
            IList<Pair<int, int>> listPos = new List<Pair<int, int>>();
            objectToMap(_object_, rootObject, map, listPos, mappingFilter);
            if (logger.IsDebugEnabled)
            {
                foreach (string key in map.Keys)
                {
                    logger.Debug("objectsToMap returning: " + key + " = " + map[key]);
                }
            }
            return map;
        }

        /// <summary>
        /// Writes the object's own members first, then descends into each sub-record through the
        /// relation that links the two classes. This lets nested collections push further list
        /// positions onto listPos.
        /// </summary>
        void objectMembersToMap(Object _object_, MappingInformation.RecordObject rootObject,
                                IDictionary<String, Value> map, IList<Pair<int,int>> listPos,
                                   MappingFilter mappingFilter)
        {
            foreach (MappingInformation.MemberObject memberObject in rootObject.getMembers())
            {
                processMember(memberObject, _object_, map, listPos);
            }
            foreach (MappingInformation.RecordObject subObject in rootObject.getSubObjects())
            {
                ClassInfo classInfo = ClassInfoCache.getClassInfo(rootObject.getRecordObjectClass());
				RelationInfo.RelationEnd relationEnd = classInfo.getRelationEnd(subObject.getRecordObjectClass(), subObject.getPropertyName());
                Object o = null;
                // If no relation end is found, o stays null and objectToMap does nothing for this
                // sub-record.
                if (relationEnd != null)
                {
                    ICollection referencedObjects = relationEnd.getReferencedObjects(_object_);
					// For a MANY end, the whole referenced collection is handed on, so its
					// elements become list positions. For a single end, exactly one referenced
					// object is needed; with zero or several, o stays null and the sub-record is
					// skipped.
					if (relationEnd.getCardinality() == RelationInfo.Cardinality.MANY)
                    {
                        o = referencedObjects;
                    }
                    else if (referencedObjects.Count == 1)
                    {
                        o = CollectionUtil.getFirst(relationEnd.getReferencedObjects(_object_));
                    }
                }
                objectToMap(o, subObject, map, listPos, mappingFilter);
            }
        }

        /// <summary>
        /// Tries the exact name first, then falls back to the name with its prefix removed. For
        /// example, "answerOrder" tries "answerOrder" and then "Order", and "emptyOrder" tries
        /// "Order". Returns null for a null or empty name.
        /// </summary>
        public MappingInformation.RecordInfo getRecordInfo(String recordName, IDictionary<String,MappingInformation.RecordInfo> records) 
        {
            if (recordName == null || recordName.Equals(""))
            {
                return null;
            }
            MappingInformation.RecordInfo recordInfo = null;
            records.TryGetValue(recordName, out recordInfo);
            if (recordInfo == null && recordName.StartsWith("answer"))
            {
                records.TryGetValue(recordName, out recordInfo);
                // TryGetValue resets recordInfo to null when the shortened name is absent, so a
                // miss here leaves the result null.
                records.TryGetValue(recordName.Substring("answer".Length), out recordInfo);
            }
            // A name starting with "answer" cannot also start with "empty", so at most one prefix
            // is ever stripped.
            if (recordInfo == null && recordName.StartsWith("empty"))
            {
                records.TryGetValue(recordName.Substring("empty".Length), out recordInfo);
            }
            return recordInfo;
        }

        /// <summary>
        /// Maps a single object directly. For a collection, it maps each element that passes the
        /// filter, pushing that element's (index, count) position while its members are written.
        /// </summary>
        void objectToMap(Object _object_, MappingInformation.RecordObject subRecordObject, IDictionary<String, Value> map,
                            IList<Pair<int,int>> listPos, MappingFilter mappingFilter)
        {
            if (_object_ is System.Collections.ICollection)
            {
                System.Collections.ICollection collection = (System.Collections.ICollection)_object_;
                List<Object> filteredObjects = new List<Object>();
                foreach (Object o in collection)
                {
                    if (mappingFilter == null || mappingFilter.shouldProcessObject(o))
                    {
                        filteredObjects.Add(o);
                    }
                }
                // If the filter removes every element, nothing is written for this sub-record.
                int numOfElements = filteredObjects.Count;
                if (numOfElements > 0)
                {
                    if (subRecordObject.getOrderBy() != null && !subRecordObject.getOrderBy().Equals(""))
                    {
                        // The orderBy property sort runs first and the filter's sortChildren runs
                        // after it, so the filter decides the final order and therefore the list
                        // indexes.
                        filteredObjects.Sort(new PropertyComparator(subRecordObject.getOrderBy()));
                    }
                    if (mappingFilter != null)
                    {
                        mappingFilter.sortChildren(filteredObjects, subRecordObject.getRecordObjectClass());
                    }
                    // One Pair is reused for all elements, and only its index changes. With 3
                    // elements, (0,3), (1,3) and (2,3) are pushed and popped in turn. With exactly
                    // 1 element nothing is pushed, so a lone element maps like a non-collection
                    // and its fields stay scalar.
                    Pair<int, int> objectListPos = new Pair<int, int>(0, numOfElements);
                    int index = 0;
                    foreach (Object o in filteredObjects)
                    {
                        if (objectListPos.getSecond() != 1)
                        {
                            objectListPos.setFirst(index);
                            listPos.Add(objectListPos);
                        }
                        objectMembersToMap(o, subRecordObject, map, listPos, mappingFilter);
                        if (objectListPos.getSecond() != 1)
                        {
                            // Popping restores the stack the caller had, so later sibling
                            // sub-records see their own positions and not this collection's.
                            listPos.RemoveAt(listPos.Count - 1);
                        }
                        ++index;
                    }
                }
            }
            else if (_object_ != null)
            {
                objectMembersToMap(_object_, subRecordObject, map, listPos, mappingFilter);
            }
        }

        /// <summary>
        /// DateTime values are formatted with the pattern shown, including its '#' characters.
        /// Everything else uses ToString. processMember never calls this with null.
        /// </summary>
        ValueString objectToValueString(Object o) 
        {
            if (o is DateTime)
            {
                DateTime date = (DateTime) o;
                return new ValueString(DateFormatter.formatDateTime(date, "#yyyy-MM-dd HH:mm:ss#"));
            }
            return new ValueString(o.ToString());
        }

        /// <summary>
        /// Reads one property of the object and stores it under the member's field. When listPos is
        /// non-empty, the value is placed at the slot given by the whole position stack inside a
        /// nested ValueList.
        /// </summary>
        void processMember(MappingInformation.MemberObject memberObject, Object _object_, IDictionary<String, Value> map, 
                                IList<Pair<int,int>> listPos)
        {
            String mappingProperty = memberObject.getName();
            ClassInfo classInfo = ClassInfoCache.getClassInfo(_object_.GetType());
            Object propVal = classInfo.getProperty<Object>(_object_, mappingProperty);
            // A null property writes nothing. The field is left absent, or keeps whatever an
            // earlier object wrote.
            if (propVal == null) 
            {
                return;
            }
            String mappingField = memberObject.getField();
            ValueString valueString = objectToValueString(propVal);
            // Outside any collection, the value simply overwrites the field, so a later write to
            // the same field replaces an earlier one.
            if (listPos.Count <= 0)
            {
                map[mappingField] = valueString;
            }
            else
            {
                Value _value;
                map.TryGetValue(mappingField, out _value);
                ValueCollection valueCol;
                // An existing scalar under this field is kept by wrapping it as the first element
                // of a new list.
                if (_value == null)
                {
                    valueCol = new ValueList();
                } 
                else if (_value is ValueCollection)
                {
                    valueCol = (ValueCollection) _value;
                }
                else
                {
                    valueCol = new ValueList();
                    valueCol.add(_value, null);
                }
                ValueCollection vc = valueCol;
                ValueCollection _vc = vc;
                // Walks one nesting level per stack entry and pads each level to its count with
                // ValueNull placeholders. One level with count 3: element 0 turns an empty list
                // into [v0, null, null], and element 1 then finds the ValueNull at j=1 and
                // replaces it, giving [v0, v1, null]. Two levels (0,2) then (1,2) on an empty
                // field give [[null, v], null].
                for (int i = 0; i < listPos.Count; ++i)
                {
                    Pair<int, int> pos = listPos[i];
                    for (int j = 0; j < pos.getSecond(); ++j)
                    {
                        ValueCollectionItem item = vc.getItemAt(j);
                        if (j == pos.getFirst())
                        {
                            // This branch handles the innermost level, where the value itself is
                            // stored.
                            if (i + 1 >= listPos.Count)
                            {
                                if (item == null)
                                {
                                    vc.add(valueString, null);
                                } 
                                else if (item.getValue() is ValueNull)
                                {
                                    item.setValue(valueString);
                                } 
                                else 
                                {
                                    // If the slot already holds a real value, it becomes a
                                    // two-element list of the old value and the new one, so
                                    // nothing written earlier is lost.
                                    ValueCollection list = new ValueList();
                                    list.add(item.getValue(), item.getKey());
                                    list.add(valueString, null);
                                    item.setValue(list);
                                }
                            } 
                            else if (item != null)
                            {
                                // At an outer level, an existing inner collection is descended
                                // into and reused.
                                if (item.getValue() is ValueCollection)
                                {
                                    _vc = (ValueCollection) item.getValue();
                                } 
                                else 
                                {
                                    // A scalar or placeholder in an outer slot is replaced by a
                                    // fresh list of ValueNulls sized to the next level's count.
                                    // The value it held is dropped.
                                    Pair<int, int> nextPos = listPos[i + 1];
                                    _vc = new ValueList();
                                    for (int k = 0; k < nextPos.getSecond(); ++k)
                                    {
                                        _vc.add(new ValueNull(), null);
                                    }
                                    item.setValue(_vc);
                                }
                            } 
                            else 
                            {
                                // When the outer slot does not exist yet, a new inner list is
                                // appended there.
                                _vc = new ValueList();
                                vc.add(_vc, null);
                            }
                        } 
                        else if (item == null)
                        {
                            // Slots other than the target index are filled with ValueNull only
                            // where nothing exists yet, so earlier values at other indexes are
                            // kept.
                            vc.add(new ValueNull(), null);
                        }
                    }
                    // _vc only changes at the target index, so the next level continues inside the
                    // inner list chosen there.
                    vc = _vc;
                }
                // The root list is stored back in the map even when it was newly created or just
                // wrapped a scalar.
                map[mappingField] = valueCol;
            }
        }

        /// <summary>
        /// Builds entity objects from a field map for a receive record and returns the graph's
        /// marked root nodes after the ObjectReplacer has processed them. An unknown record gives
        /// an empty list.
        /// </summary>
        public IList<Object> mapToObjects(IDictionary<String, Value> fieldsMap, String recordName, 
                                          MappingInformation mapInfo, WorkflowContext workflowContext)
        {
            MappingInformation.RecordInfo recordInfo = getRecordInfo(recordName, mapInfo.getReceiveRecords());
			if (recordInfo == null)
			{
				logger.Debug("No mapping found for record " + recordName);
				return new List<Object>();
			}
			MappingInformation.RecordObject rootObject = recordInfo.getRecordObject();
            // Only record objects needing more than one instance get an entry; readers treat a
            // missing entry as 0.
            IDictionary<MappingInformation.RecordObject, int> estimates = new Dictionary<MappingInformation.RecordObject, int>();
            estimateCount(rootObject, fieldsMap, estimates, 0);
			if (logger.IsDebugEnabled)
			{
				foreach (KeyValuePair<MappingInformation.RecordObject, int> me in estimates)
				{
					logger.Debug("Estimated count: " + me.Key.getSimpleClassName() + ":" + me.Value);
				}
			}
			// Collects every entity created during this call, so the Graph sees roots, details,
			// clones and parents created along the way.
			ISetCollection<Object> allCreatedEntities = new LinkedHashSetCollection<Object>();
            Object instances = createInstances(rootObject, fieldsMap, allCreatedEntities, estimates);
            if (logger.IsDebugEnabled)
            {
                String graphviz = GraphVizUtil.toGraphViz(instances);
                logger.Debug("MapToObjects:  createInstances returned:");
                logger.Debug(graphviz);
                logger.Debug("MapToObjects:  createInstances returned end");
            }
            Graph graph = new Graph(allCreatedEntities);
            markRootObjects(instances, graph);
            // objectReplacer is used here without a null check, so it must be configured before
            // this method is called.
            Graph toHandle = objectReplacer.replaceExistingObjects(graph, workflowContext);
            return toHandle.getMarkedNodes();
		}

        /// <summary>
        /// Nested lists are flattened recursively, so each leaf object of the returned structure is
        /// marked as a root node.
        /// </summary>
        private void markRootObjects(Object instances, Graph graph)
        {
            if (instances is System.Collections.ICollection)
            {
                foreach (Object o in (System.Collections.ICollection)instances)
                {
                    markRootObjects(o, graph);
                }
            }
            else 
            {
                graph.markNode(instances);
            }
        }

        /// <summary>
        /// Stores in estimates how many instances a record object must be split into. The count is
        /// the largest ValueList size among its own fields, raised by details on single or
        /// own-parent relations and pushed down to details that take the parent's count.
        /// </summary>
        protected void estimateCount(MappingInformation.RecordObject recordObject,
                                            IDictionary<String, Value> fieldsMap,
                                            IDictionary<MappingInformation.RecordObject, int> estimates, int estimatedObjectCount)
		{
			ClassInfo classInfo = ClassInfoCache.getClassInfo(recordObject.getRecordObjectClass());
            Value val;
			// Missing fields and scalar values do not raise the count. For example, fields holding
			// lists of 2 and 4 values give 4.
			foreach (MappingInformation.MemberObject memberObject in recordObject.getMembers())
			{
				fieldsMap.TryGetValue(memberObject.getField(), out val);
				if (val is ValueList)
				{
					int size = ((ValueList) val).getCount();
					if (estimatedObjectCount < size)
					{
						estimatedObjectCount = size;
					}
				}
			}
			foreach (MappingInformation.RecordObject detailRecordObject in recordObject.getSubObjects())
			{
                RelationInfo.RelationEnd relationEnd = classInfo.getRelationEnd(detailRecordObject.getRecordObjectClass(), detailRecordObject.getPropertyName());
				// Failing here for a missing relation lets the second loop below use each relation
				// end without checking it.
				if (relationEnd == null)
				{
					throw (new System.Exception("No relation found between classes " + classInfo.getClazz() + " and "
						+ detailRecordObject.getRecordObjectClass()));
				}
				// When the detail side is single, or every detail needs its own parent, each
				// detail instance requires a separate parent. A detail estimated at 3 therefore
				// raises this object's count to 3.
				if (relationEnd.getCardinality() == RelationInfo.Cardinality.ONE || detailRecordObject.getEveryInstanceNeedsOwnParent())
				{
					estimateCount(detailRecordObject, fieldsMap, estimates, 0);
                    int est = estimates.ContainsKey(detailRecordObject) ? estimates[detailRecordObject] : 0;
					if (est > estimatedObjectCount)
					{
						estimatedObjectCount = est;
					}
				}
				else if (relationEnd.getOtherEnd().getCardinality() != RelationInfo.Cardinality.ONE)
				{
					estimateCount(detailRecordObject, fieldsMap, estimates, 0);
				}
			}
            // The second pass runs after the first, so the count passed down already includes any
            // increase from details. Details whose other end is single, or all details when this
            // object needs its own parent, get that count as their minimum.
            foreach (MappingInformation.RecordObject detailRecordObject in recordObject.getSubObjects())
			{
				RelationInfo.RelationEnd relationEnd = classInfo.getRelationEnd(detailRecordObject.getRecordObjectClass(), detailRecordObject.getPropertyName());
                if (relationEnd.getOtherEnd().getCardinality() == RelationInfo.Cardinality.ONE || recordObject.getEveryInstanceNeedsOwnParent())
				{
					estimateCount(detailRecordObject, fieldsMap, estimates, estimatedObjectCount);
				}
			}
			// Counts of 0 or 1 are not stored. A later call for the same record object can
			// overwrite an earlier entry.
			if (estimatedObjectCount > 1)
			{
				estimates[recordObject] = estimatedObjectCount;
			}
		}

        /// <summary>
        /// Creates the instance or instances for one record object, sets their members, recursively
        /// creates and links the details, and fills in defaults. The result is an object, a list of
        /// objects, or null for an optional record with no values.
        /// </summary>
        protected Object createInstances(MappingInformation.RecordObject recordObject,
											  IDictionary<String, Value> fieldsMap,
											  ISetCollection<Object> allCreatedEntities,
											  IDictionary<MappingInformation.RecordObject, int> estimates)
		{
			Object master = null;
            ClassInfo classInfo = ClassInfoCache.getClassInfo(recordObject.getRecordObjectClass());
            // An optional record starts with no instance. setMember creates one only when a
            // non-null value arrives, so optional records without data produce nothing.
            if (!recordObject.isOptional())
			{
                master = classInfo.createNewInstance();
                changeMetaDataState(master, MetaDataState.Undefined, MetaDataState.New);
			}
			bool hasDefaultValues = false;
            Value val;
			// setMember may return a list instead of master when a field holds a ValueList, so
			// master is reassigned on every member.
			foreach (MappingInformation.MemberObject memberObject in recordObject.getMembers())
			{
				fieldsMap.TryGetValue(memberObject.getField(), out val);
				if (memberObject.getDefaultValue() != null)
				{
					hasDefaultValues = true;
				}
				if (val != null)
				{
                    master = setMember(master, memberObject.getName(), val, classInfo);
				}
            }
            // Registration happens after the members are set, so clones made by setMember are
            // included. addToAllCreatedEntities flattens lists for this.
            addToAllCreatedEntities(allCreatedEntities, master);
            // Details collect into their own set and are merged into the caller's set only after
            // this level's parents and clones.
            ISetCollection<Object> allCreatedDetailEntities = new LinkedHashSetCollection<Object>();
			foreach (MappingInformation.RecordObject detailRecordObject in recordObject.getSubObjects())
			{
				Object detail = createInstances(detailRecordObject, fieldsMap, allCreatedDetailEntities, estimates);
				if (detail != null)
				{
                    // A single master is split into est instances the first time a detail exists.
                    // With est 3, master becomes [master, clone, clone], and setRelation can then
                    // pair it element by element.
                    int est = estimates.ContainsKey(recordObject) ? estimates[recordObject] : 0;
					if ((master is System.Collections.ICollection == false) && est > 1)
					{
						IList<Object> list = new List<Object>();
						list.Add(master);
						for (int i = 1; i < est; i++)
						{
							list.Add(classInfo.Clone(master,allCreatedEntities));
						}
						master = list;
					}
                    // setRelation may replace master by a newly created parent or by a list. Only
                    // the master half of the result is kept here.
                    Pair<Object, Object> pair = setRelation(master, detail, recordObject, detailRecordObject, allCreatedEntities);
                    master = pair.getFirst();
                }
            }
            allCreatedEntities.AddRange(allCreatedDetailEntities);
            if (master != null)
            {
                // Defaults run after relations, so clones made in this method receive them too.
                // Values that were already set are left untouched.
                if (hasDefaultValues)
                {
                    insertDefaultValues(master, recordObject);
                }
            }
			return master;
		}
        /// <summary>
        /// Creates one instance, marks it New and registers it at once. setRelation uses it for
        /// parents it has to create itself.
        /// </summary>
        private Object createNewInstance(ClassInfo classInfo, ISetCollection<Object> allCreatedEntities)
        {
            Object obj = classInfo.createNewInstance();
            changeMetaDataState(obj, MetaDataState.Undefined, MetaDataState.New);
            allCreatedEntities.Add(obj);
            return obj;
        }

		/// <summary>
		/// Adds the object, or each leaf of nested collections, to the set. Null entries are
		/// skipped.
		/// </summary>
		private void addToAllCreatedEntities(ISetCollection<Object> allCreatedEntities, Object master)
		{
			if (master is System.Collections.ICollection)
			{
                foreach (Object obj in (System.Collections.ICollection)master)
                {
                    addToAllCreatedEntities(allCreatedEntities, obj);
                }
            } 
            else if (master != null)
            {
                allCreatedEntities.Add(master);
            }
        }

        /// <summary>
        /// Only properties that are still null get their member's default value. Lists are handled
        /// element by element, and null or ValueNull masters are ignored.
        /// </summary>
        private void insertDefaultValues(Object master, MappingInformation.RecordObject recordObject)
		{
			if (master == null)
			{
				return;
			}
			if (master is ValueNull)
			{
				return;
			}
			if (master is System.Collections.ICollection)
			{
                foreach (Object obj in (System.Collections.ICollection)master)
                {
                    insertDefaultValues(obj, recordObject);
                }
            } 
            else
            {
                foreach (MappingInformation.MemberObject memberObject in recordObject.getMembers())
                {
                    if (memberObject.getDefaultValue() != null)
                    {
                        ClassInfo classInfo = ClassInfoCache.getClassInfo(master.GetType());
                        if (classInfo.getProperty<Object>(master, memberObject.getName()) == null) {
                            master = setMember(master, memberObject.getName(), memberObject.getDefaultValue(), classInfo);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Undefined acts as a wildcard for fromState. Every caller in this class passes Undefined,
		/// so the state is always set to toState.
		/// </summary>
		private void changeMetaDataState(Object master, MetaDataState fromState, MetaDataState toState)
		{
			MetaDataState metaDataState = metaDataPolicy.getMetaDataState(master);
			if (fromState == MetaDataState.Undefined || fromState == metaDataState)
			{
				metaDataPolicy.setMetaDataState(master, toState);
			}
        }

        /// <summary>
        /// Applies val to the entity's member and returns the result, which can differ from entity.
        /// Lists pair with ValueCollections, a single entity fans out into one instance per
        /// collection element, and a null entity is created on the first non-null scalar.
        /// </summary>
        object setMember(Object entity, String member, Value val, ClassInfo classInfo)
        {
            bool valIsValueCollection = val is ValueCollection;
            bool entityIsCollection = entity is System.Collections.ICollection;
            Object obj = entity;
            // A list of entities and a ValueCollection are paired element by element. Elements
            // beyond the shorter of the two are left out of the returned list.
            if (entityIsCollection && valIsValueCollection)
            {
                ValueCollection valueCol = (ValueCollection)val;
                // The cast requires entity to implement ICollection<Object>, as the List<Object>
                // results built in this class do.
                ICollection<Object> array = (ICollection<Object>)entity;
                IEnumerator<ValueCollectionItem> iterator1 = valueCol.GetEnumerator();
                IEnumerator<Object> iterator2 = array.GetEnumerator();
                ICollection<Object> list = new List<Object>();
                while (iterator1.MoveNext() && iterator2.MoveNext())
                {
                    Object retVal = setMember(iterator2.Current, member, iterator1.Current.getValue(), classInfo);
                    list.Add(retVal);
                }
                if (iterator1.MoveNext() || iterator2.MoveNext()) 
                {
                    logger.Error(new LocalizedErrorMessage("AU-MS-E002", "Two lists with different number number of elements detected: {0} and {1}", new Object[] { val, entity }));
                }
                obj = list;
            }
            else if (!entityIsCollection && valIsValueCollection)
            {
                ValueCollection valueCol = (ValueCollection)val;
                IEnumerator<ValueCollectionItem> iterator1 = valueCol.GetEnumerator();
                ICollection<Object> array = new List<Object>();
                Object current = entity;
                bool b = iterator1.MoveNext();
                while (b)
                {
                    Value _val = iterator1.Current.getValue();
                    b = iterator1.MoveNext();
                    // reuse entity as return value and create a copy for all other members of ValueList
                    if (b) 
                    {
                        current = classInfo.Clone(entity);
                    } 
                    else 
                    {
                        current = entity;
                    }
                    Object retVal = setMember(current, member, _val, classInfo);
                    array.Add(retVal);
                }
                // An empty ValueCollection yields an empty list, so the entity is no longer part
                // of the returned result.
                obj = array;
            }
            else if (entityIsCollection && !valIsValueCollection)
            {
                ICollection<Object> array = (ICollection<Object>)entity;
                IEnumerator<Object> iterator2 = array.GetEnumerator();
                ICollection<Object> list = new List<Object>();
                while (iterator2.MoveNext())
                {
                    Object detailEntity = iterator2.Current;
                    Object retVal = setMember(detailEntity, member, val, classInfo);
                    list.Add(retVal);
                }
                obj = list;
            }
            else if (!(val is ValueNull))
            {
                if (entity == null)
                {
                    entity = classInfo.createNewInstance();
                    changeMetaDataState(entity, MetaDataState.Undefined, MetaDataState.New);
                    obj = entity;
                }
                // setting a single member, single entity field
                PropertyInfo propInfo = classInfo.getPropertyInfos()[member] as PropertyInfo;
                // An unknown member name is reported with an exception naming the member and the
                // class.
                if (propInfo == null) {
                    throw (new System.Exception("Property " + member + " is not defined for class " + classInfo.getClazz()));
                }
                // The script Value is converted to the property's declared type before it is
                // assigned.
                Object javaValue = ProxyUtil.convertValueToJavaObject(val, propInfo.getPropertyType());
                classInfo.setProperty<Object>(entity, propInfo, javaValue);
            }
            return obj;
        }

        /// <summary>
        /// Links master and detail through the relation end of the detail's property. Returns the
        /// pair, possibly with a newly created parent or with lists built so that both sides can be
        /// paired one to one.
        /// </summary>
        Pair<Object, Object> setRelation(Object master, Object detail,
                                                MappingInformation.RecordObject masterRecordObject,
                                                MappingInformation.RecordObject detailRecordObject,
                                                ISetCollection<Object> allCreatedEntities)
        {
            Pair<Object, Object> pair = new Pair<Object, Object>(master, detail);
            // Without a detail, nothing is linked and the inputs come back unchanged.
            if (detail == null)
            {
                return pair;
            }
            ClassInfo classInfo = ClassInfoCache.getClassInfo(masterRecordObject.getRecordObjectClass());
            RelationInfo.RelationEnd relationEnd = classInfo.getRelationEnd(detailRecordObject.getRecordObjectClass(), detailRecordObject.getPropertyName());
            if (relationEnd == null)
            {
                throw (new System.Exception("No relation found between classes " + classInfo.getClazz() + " and " + detailRecordObject.getRecordObjectClass()));
            }
            bool isMasterCollection = master is System.Collections.IList;
            bool isDetailCollection = detail is System.Collections.IList;
            // Two single objects: a missing master is created only when the detail record creates
            // its parent. Otherwise the detail stays unlinked.
            if (!isMasterCollection && !isDetailCollection)
            {
                if ((master == null) && detailRecordObject.getCreatesParent())
                {
                    master = createNewInstance(classInfo, allCreatedEntities);
                    pair.setFirst(master);
                }
                if (master != null)
                {
                    relationEnd.performRelation(master, detail);
                }
            }
            else if (isMasterCollection && isDetailCollection)
            {
                IList masterList = (IList)master;
                IList detailList = (IList)detail;
                for (int i = 0; i < masterList.Count && i < detailList.Count; ++i)
                {
                    Object masterObj = masterList[i];
                    Object detailObj = detailList[i];
                    Pair<Object, Object> pair2 = setRelation(masterObj, detailObj, masterRecordObject,
                                                                detailRecordObject, allCreatedEntities);
                    if (pair2.getFirst() != masterObj)
                    {
                        masterList[i] = pair2.getFirst();
                    }
                    if (pair2.getSecond() != detailObj)
                    {
                        detailList[i] = pair2.getSecond();
                    }
                }
            }
            else if (!isMasterCollection && isDetailCollection)
            {
                // A missing master that the detail may not create leaves every detail unlinked.
                if ((master == null) && !detailRecordObject.getCreatesParent())
                {
                    return pair;
                }
                IList detailList = (IList)detail;
                // On a MANY end with shared parents, one master is linked to every detail, and a
                // missing master is created once.
                if (relationEnd.getCardinality() == RelationInfo.Cardinality.MANY && !detailRecordObject.getEveryInstanceNeedsOwnParent())
                {
                    if (master == null)
                    {
                        master = createNewInstance(classInfo, allCreatedEntities);
                        pair.setFirst(master);
                    }
                    for (int i = 0; i < detailList.Count; ++i)
                    {
                        Object detailObj = detailList[i];
                        Pair<Object, Object> pair2 = setRelation(master, detailObj, masterRecordObject, detailRecordObject, allCreatedEntities);
                        if (master != pair2.getFirst()) 
                        {
                            pair.setFirst(pair2.getFirst());
                        }
                        if (detailObj != pair2.getSecond()) 
                        {
                            detailList[i] = pair2.getSecond();
                        }
                    }
                }
                else
                {
                    // Otherwise each detail gets its own master: the first reuses master and the
                    // rest are clones. Master M with details [d1, d2, d3] becomes [M, clone,
                    // clone]. A null slot stays null when there is also no master.
                    IList<Object> newMasterList = new List<Object>();
                    if (master != null)
                    {
                        allCreatedEntities.Remove(master);
                        allCreatedEntities.Add(master);
                    }
                    bool first = true;
                    for (int i = 0; i < detailList.Count; ++i)
                    {
                        Object masterObj;
                        if (detailList[i] == null && master == null)
                        {
                            newMasterList.Add(null);
                        }
                        else
                        {
                            if (master == null)
                            {
                                masterObj = createNewInstance(classInfo, allCreatedEntities);
                            }
                            else if (first)
                            {
                                masterObj = master;
                                first = false;
                            }
                            else 
                            {
                                masterObj = classInfo.Clone(master , allCreatedEntities);
                            }
                            newMasterList.Add(masterObj);
                        }
                    }
                    // The pair returned holds the new master list, which createInstances stores as
                    // master.
                    pair = setRelation(newMasterList, detailList, masterRecordObject, detailRecordObject, allCreatedEntities);
                }
            } 
            // Master is Collection detail is not a collection
            else if (isMasterCollection && !isDetailCollection)
            {
                // If a detail may belong to many masters, the same detail object is linked to
                // every master in the list.
                if (relationEnd.getOtherEnd().getCardinality() == RelationInfo.Cardinality.MANY)
                {
                    IList masterList = (IList)master;
                    for (int i = 0; i < masterList.Count; ++i)
                    {
                        Object masterObj = masterList[i];
                        Pair<Object, Object> pair2 = setRelation(masterObj, detail, masterRecordObject, detailRecordObject, allCreatedEntities);
                        if (masterObj != pair2.getFirst())
                        {
                            masterList[i] = pair2.getFirst();
                        }
                        if (detail != pair2.getSecond())
                        {
                            pair.setSecond(pair2.getSecond());
                        }
                    }
                }
                else
                {
                    // Otherwise the detail is cloned so that each master gets its own detail: the
                    // first master keeps the original and the others get clones. The lists are
                    // then paired.
                    IList masterList = (IList)master;
                    IList<Object> newDetailList = new List<Object>();
                    allCreatedEntities.Remove(detail);
                    allCreatedEntities.Add(detail);
                    ClassInfo detailClassInfo = ClassInfoCache.getClassInfo(detail.GetType());
                    bool first = true;
                    for (int i = 0; i < masterList.Count; ++i)
                    {
                        Object detailObj;
                        if (first)
                        {
                            detailObj = detail;
                            first = false;
                        } 
                        else 
                        {
                            detailObj = detailClassInfo.Clone(detail, allCreatedEntities);
                        }
                        newDetailList.Add(detailObj);
                    }
                    pair = setRelation(masterList, newDetailList, masterRecordObject, detailRecordObject, allCreatedEntities);
                }
            }
            return pair;
        }
        #region Getter/Setter

        /// <summary>
        /// Decides how an object's MetaDataState is read and written. New instances are marked New
        /// through it.
        /// </summary>
        private MetaDataPolicy metaDataPolicy = new DefaultMetaDataPolicy();

        public ObjectReplacer<Graph> getObjectReplacer()
        {
            return objectReplacer;
        }

        public void setObjectReplacer(ObjectReplacer<Graph> objectReplacer)
        {
            this.objectReplacer = objectReplacer;
        }

        public MetaDataPolicy getMetaDataPolicy()
        {
            return metaDataPolicy;
        }

        public void setMetaDataPolicy(MetaDataPolicy metaDataPolicy)
        {
            this.metaDataPolicy = metaDataPolicy;
        }

        /// <summary>
        /// No initializer, so this stays null until setObjectReplacer or the ObjectReplacer
        /// property assigns it. mapToObjects depends on it.
        /// </summary>
        ObjectReplacer<Graph> objectReplacer;

        #endregion Getter/Setter

        #region Cleanup

        /// <summary>
        /// These properties only forward to the get and set methods, so both access paths read and
        /// write the same fields.
        /// </summary>
        public MetaDataPolicy MetaDataPolicy { get { return getMetaDataPolicy(); } set { setMetaDataPolicy(value); } }

        public ObjectReplacer<Graph> ObjectReplacer { get { return getObjectReplacer(); } set { setObjectReplacer(value); } }

        #endregion Cleanup
	}
}

/*
 * Static helpers that reshape string-keyed maps of script Values, either in place or into a new
 * map. shrinkListOfSameValues collapses collections whose items are all equal strings or all nulls
 * into one value; it asks a ShrinkPolicy for each key and skips keys paired with a "$key"
 * companion. combineMaps merges several maps key by key, with combineValues and a CombineMode
 * deciding how missing values are gathered. combineDateTimeFields groups dotted keys such as
 * "start.date" and "start.hour" by their prefix, passes the nine parts to combineDateTime, which
 * parses each part through getValueDateTime, and stores the joined result under the prefix.
 */
using System;
using System.Collections.Generic;

using de.selvovio.aurelio.core.connectivity.highlevel.freeform;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.parser;
using de.selvovio.aurelio.core.util;
using de.selvovio.compatibility.collections;

namespace de.selvovio.aurelio.core.connectivity.highlevel {
	public class HighLevelUtils {

		public static void shrinkListOfSameValues(IDictionary<string, Value> fields, ShrinkPolicy shrinkPolicy) {
			// The keys are copied first because the loop writes back into fields, which would
			// invalidate an enumerator over fields.Keys.
			ICollection<string> collection = new List<string>(fields.Keys);
			foreach (string key in collection) {
				Value value = fields[key];
				// Keys ending in "$key" are never shrunk themselves, and a collection that has
				// such a companion entry is left alone as well.
				if (value is ValueCollection && !key.EndsWith("$key")) {
					ValueCollection values = (ValueCollection)value;
					Value keys;
					fields.TryGetValue(key + "$key", out keys);
					if (keys == null && shrinkPolicy.shouldShrink(key)) {
						Value shrinked = shrinkListOfSameValues(values);
						// The private overload returns the same instance when nothing collapses,
						// so only a real change is written back.
						if (shrinked != values) {
							fields[key] = shrinked;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the first item when every item, after nested collections are shrunk, is the same
		/// string, or when every item is ValueNull; otherwise returns valueList itself. Examples:
		/// ["x","x"] gives "x", [null,null] gives the first ValueNull, ["x",null] and ["",null]
		/// stay lists, and [["a","a"],["a","a"]] gives "a". Nested collections that did shrink are
		/// written back into their items even when the outer list does not.
		/// </summary>
		private static Value shrinkListOfSameValues(ValueCollection valueList) {
			if (valueList == null || valueList.getCount() == 0) {
				return valueList;
			}

			// allNull records whether the first item was ValueNull, value holds the first item's
			// string, and shrink turns false at the first mismatch.
			bool allNull = false;
			bool shrink = true;
			string value = "";
			Value first = null;
			System.Collections.IEnumerator iterator = valueList.GetEnumerator();
			while (iterator.MoveNext()) {
				ValueCollectionItem item = (ValueCollectionItem)iterator.Current;
				Value val = item.getValue();
				// Nested collections are still processed after shrink is false, so their in-place
				// updates happen anyway; a nested list that cannot shrink keeps this list from
				// shrinking.
				if (val is ValueCollection) {
					val = shrinkListOfSameValues((ValueCollection)val);
					if (val == item.getValue()) {
						shrink = false;
					} else {
						item.setValue(val);
					}
				}
				if (shrink) {
					if (first == null) {
						first = val;
						if (val is ValueNull) {
							allNull = true;
						} else {
							value = ((ValueString)val).getVal();
						}
					} else {
						// A ValueNull item compares as the empty string here, so the allNull
						// checks are what tell null apart from "".
						string priorValue = "";
						if (val is ValueNull) {
							if (!allNull) {
								shrink = false;
							}
						} else {
							if (allNull) {
								shrink = false;
							}
							priorValue = ((ValueString)val).getVal();
						}
						if (!(value.Equals(priorValue))) {
							shrink = false;
						}
					}
				}
			}
			if (!shrink) {
				return valueList;
			}
			return first;
		}

		/// <summary>
		/// ALL adds a ValueNull for each map that is null or lacks the key, NOTNULL skips those
		/// maps, and FIRST returns the first value found; a key mapped to null counts as missing.
		/// One gathered value is returned unwrapped, and none gives an empty ValueList. Example:
		/// maps {a:1} and {b:2} give a = [1, null] under ALL and a = 1 under NOTNULL or FIRST.
		/// </summary>
		private static Value combineValues(string key, CombineMode combineMode, params IDictionary<string, Value>[] fieldMaps) {
			ValueCollection values = new ValueList();
			foreach (IDictionary<string, Value> fieldMap in fieldMaps) {
				Value val = null;
				if (fieldMap != null) {
					fieldMap.TryGetValue(key, out val);
				}
				if (val == null) {
					//Only add nulls for ALL-Mode
					if (combineMode == CombineMode.ALL) {
						values.add(new ValueNull(), null);
					}
				} else {
					if (combineMode == CombineMode.FIRST) {
						//Take the first value
						return val;
					}
					values.add(val, null);
				}
			}
			if (values.getCount() == 1) {
				//Return just the value, there was no List recieved anyway
				return values.getValueAt(0);
			}
			return values;
		}
		
		/**
		 * Creates a new combined map containing the values of both source maps.
		 * @param combineMode Indicates which fields from the source maps to put into the new map.
		 * @param fieldMaps
		 * @return A combined map containing all fields of all source maps.
		 */
		public static IDictionary<string, Value> combineMaps(CombineMode combineMode, params IDictionary<string, Value>[] fieldMaps) {
			// No maps gives null, and a single map is returned as the same instance rather than as
			// a merged copy.
			if (fieldMaps == null || fieldMaps.Length == 0) {
				return null;
			}
			if (fieldMaps.Length == 1) {
				return fieldMaps[0];
			}
			IDictionary<string, Value> output = new Dictionary<string, Value>();
			foreach (IDictionary<string, Value> fieldMap in fieldMaps) {
				if (fieldMap == null) {
					continue;
				}
				foreach (KeyValuePair<string, Value> field in fieldMap) {
					// A key already seen in an earlier map was combined across all maps at that
					// point, so it is skipped.
					if (output.ContainsKey(field.Key)) {
						continue;
					}
					// combineValues scans every map, including those before the current one, so
					// list order follows the order of the maps.
					Value val = combineValues(field.Key, combineMode, fieldMaps);
					output[field.Key] = val;
				}
			}
			return output;
		}

		public static void combineDateTimeFields(IDictionary<string, Value> fields) {
			// The keys are copied into a set because parent keys are added to fields during the
			// loop.
			ISetCollection<string> collection = new HashSetCollection<string>(fields.Keys);
			foreach (string key in collection) {
				if (key.Contains(".")) {
					string parentKey = key.Substring(0, key.IndexOf('.'));
					// Once a parent key exists, whether from the input or from an earlier
					// iteration, its remaining dotted keys are skipped; the dotted source entries
					// stay in the map.
					if (!fields.ContainsKey(parentKey)) {
						Value date, time, hour, minute, second, day, month, century, year;
						fields.TryGetValue(parentKey + ".date", out date);
						fields.TryGetValue(parentKey + ".time", out time);
						fields.TryGetValue(parentKey + ".hour", out hour);
						fields.TryGetValue(parentKey + ".minute", out minute);
						fields.TryGetValue(parentKey + ".second", out second);
						fields.TryGetValue(parentKey + ".day", out day);
						fields.TryGetValue(parentKey + ".month", out month);
						fields.TryGetValue(parentKey + ".century", out century);
						fields.TryGetValue(parentKey + ".year", out year);
						// This is the fixed slot order that combineDateTime reads by index.
						Value[] values = {date, time, hour, minute, second, day, month, century, year};
						Value dateTime = combineDateTime(values);
						// A ValueNull result means no date or time was set, so no parent key is
						// created.
						if (!(dateTime is ValueNull)) {
							fields[parentKey] = dateTime;
						}
					}
				}
			}
		}

		/// <summary>
		/// Exactly nine parts are expected, in the order date, time, hour, minute, second, day,
		/// month, century, year. When collections are present, each index is combined separately,
		/// with scalars reused at every index, giving a ValueList. A collection whose length
		/// differs from one already taken from an earlier collection of length other than one
		/// throws LocalizedRuntimeException; for example, a date list of 3 with a time list of 2.
		/// </summary>
		private static Value combineDateTime(Value[] values) {
			if (values.Length != 9) {
				throw new Exception();
			}
			int length = 1;
			foreach (Value value in values) {
				if (value is ValueCollection) {
					int newLength = ((ValueCollection)value).getCount();
					if (length == 1) {
						length = newLength;
					} else {
						if (newLength != length) {
							throw new LocalizedRuntimeException("AU-HU-E001", "Two lists with different number of elements detected in combineDateTime: {0} and {1}", newLength, length);
						}
					}
				}
			}
			if (length > 1) {
				ValueList multiple = new ValueList();
				for (int t = 0; t < length; t++) {
					Value[] singleValue = new Value[9];
					for (int v = 0; v < 9; v++) {
						Value value = values[v];
						if (value is ValueCollection) {
							singleValue[v] = ((ValueCollection)value).getValueAt(t);
						} else {
							singleValue[v] = value;
						}
					}
					multiple.add(combineDateTime(singleValue), null);
				}
				return multiple;
			}
			// The date and time parts set whole halves first, so the single fields applied after
			// them override those halves.
			ValueDateTime output = new ValueDateTime();
			ValueDateTime component = getValueDateTime(values[0]);
			if (component != null) {
				output.setDateFrom(component);
			}
			component = getValueDateTime(values[1]);
			if (component != null) {
				output.setTimeFrom(component);
			}
			component = getValueDateTime(values[2]);
			if (component != null) {
				output.setHour(component.getHour());
			}
			component = getValueDateTime(values[3]);
			if (component != null) {
				output.setMinute(component.getMinute());
			}
			component = getValueDateTime(values[4]);
			if (component != null) {
				output.setSecond(component.getSecond());
			}
			component = getValueDateTime(values[5]);
			if (component != null) {
				output.setDay(component.getDay());
			}
			component = getValueDateTime(values[6]);
			if (component != null) {
				output.setMonth(component.getMonth());
			}
			component = getValueDateTime(values[7]);
			if (component != null) {
				output.setCentury(component.getCentury());
			}
			component = getValueDateTime(values[8]);
			if (component != null) {
				output.setYear(component.getYear());
			}
			if (!output.isTimeSet() && !output.isDateSet()) {
				return new ValueNull();
			}
			return new ValueString(output.ToString());
		}

		/// <summary>
		/// Only ValueString inputs are parsed; any other Value, or text that ValueDateTime.create
		/// does not turn into a ValueDateTime, gives null, and the caller then skips that part.
		/// </summary>
		private static ValueDateTime getValueDateTime(Value value) {
			if (value is ValueString) {
				Value dateTime = ValueDateTime.create(((ValueString)value).getVal(), null);
				if (dateTime is ValueDateTime) {
					return (ValueDateTime)dateTime;
				}
			}
			return null;
		}

		/// <summary>
		/// Tells combineValues how to treat maps without the key: ALL keeps a ValueNull
		/// placeholder, NOTNULL drops the map, FIRST stops at the first present value.
		/// </summary>
		public enum CombineMode {
			ALL, NOTNULL, FIRST
		}

	}
}

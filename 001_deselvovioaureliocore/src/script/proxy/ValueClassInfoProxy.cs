/*
 * Script value for a class that exposes named members from a map, filled at construction with a
 * single new function that creates instances of that class.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;
using de.selvovio.aurelio.core.util.reflection;

namespace de.selvovio.aurelio.core.script.proxy {
	public class ValueClassInfoProxy : ValueScalar {
		private IDictionary<String, Value> map = new Dictionary<String, Value>();

		public ValueClassInfoProxy(ClassInfo classInfo) {
			addEntry("new", new FunctionNew(classInfo));
		}

		public override Value getValue(String name, Context context) {
			Value t;
			// Unknown names give an invalid value, not an exception; addEntry stores names
			// lower-cased but this lookup uses the name as given, so only an all-lower-case name
			// such as "new" can match.
			map.TryGetValue(name, out t);
			if (null == t) {
				t = new ValueInvalid("unknown member '" + name + "'");
			}
			return t;
		}
		public void addEntry(String name, Value v) {
			// Null or empty names and null values are rejected with a plain Exception.
			if (name == null || name.Equals("") || v == null) {
				throw new Exception();
			}
			map[name.ToLower()] = v;
		}
	}
}

/*
 * Keeps an ordered list of items with optional string keys, plus a dictionary from each key to the
 * same item object for lookup by name. Items are reached by 1-based number or by key. Evaluation
 * returns either the list itself or a newly evaluated copy. Assigning a field is passed on to
 * every item.
 */
namespace de.selvovio.aurelio.core.script.datatypes {
	using Scope = de.selvovio.aurelio.core.script.Scope;
	using Context = de.selvovio.aurelio.core.script.Context;

	public class ValueList : ValueCollection {
		private System.Collections.Generic.List<ValueCollectionItem> itemList;
		private System.Collections.Generic.Dictionary<string, ValueCollectionItem> itemMap;

		/// <summary>
		/// When true, evaluate hands back this list unchanged; only the two-argument constructor
		/// can switch it off.
		/// </summary>
		private bool evaluateReturnsThis = true;

		public ValueList(Location location, bool evalReturnThis) : base(location) {
			evaluateReturnsThis = evalReturnThis;
			itemList = new System.Collections.Generic.List<ValueCollectionItem>();
			itemMap = new System.Collections.Generic.Dictionary<string, ValueCollectionItem>();
		}

		public ValueList(Location location) : base(location) {
			itemList = new System.Collections.Generic.List<ValueCollectionItem>();
			itemMap = new System.Collections.Generic.Dictionary<string, ValueCollectionItem>();
		}

		public ValueList() {
			itemList = new System.Collections.Generic.List<ValueCollectionItem>();
			itemMap = new System.Collections.Generic.Dictionary<string, ValueCollectionItem>();
		}

		public override Value evaluate(Scope scope, Context context, System.Type preferredReturnType) {
			// In a boolean context the result is 1 when the list has items and -1 when it is
			// empty. Otherwise, unless evaluateReturnsThis is set, a copy is built with each item
			// evaluated and the keys kept.
			if (preferredReturnType != null && preferredReturnType == typeof(ValueBoolean)) {
				return new ValueBoolean(itemList.Count == 0 ? -1 : 1);
			}
			if (evaluateReturnsThis) {
				return this;
			}

			ValueList res = new ValueList(new Location(getLocation(), getLocation()));

			foreach (ValueCollectionItem item in this) {
				Value v = item.getValue().evaluate(scope, context);
				res.add(v, item.getKey());
			}
			return res;
		}

		/// <summary>
		/// A key already present has its item's value replaced in place, so the item keeps its
		/// position. Null keys are never merged, so each such call appends a new item.
		/// </summary>
		public override void add(Value v, string key) {
			if (key != null && itemMap.ContainsKey(key)) {
				ValueCollectionItem val;
				itemMap.TryGetValue(key, out val);
				val.setValue(v);
			} else {
				ValueCollectionItem item = new ValueCollectionItem(key, v);
				itemList.Add(item);
				if (key != null) {
					itemMap[key] = item;
				}
			}
		}

		public override System.Collections.Generic.IEnumerator<ValueCollectionItem> GetEnumerator() {
			return this.itemList.GetEnumerator();
		}

		public override int getCount() {
			return itemList.Count;
		}

		protected override ValueCollectionItem getItemAt(Value v) {
			if (v is ValueInvalid) {
				return null;
			}

			ValueCollectionItem item = null;

			// Numbers are 1-based positions truncated to int: 1 maps to index 0 and 2.7 to index
			// 1. Any other value becomes a key, taken from the string content of a ValueString and
			// from ToString otherwise. A miss gives null.
			if (v is ValueNumeric) {
				ValueNumeric n = (ValueNumeric) v;
				item = getItemAt((int)n.getVal() - 1);
			} else {
				string key;
				if (v is ValueString) {
					ValueString n = (ValueString) v;
					key = n.getVal();
				} else {
					key = v.ToString();
				}
				item = getItemAt(key);
			}
			return item;
		}

		public override ValueCollectionItem getItemAt(int n) {
			if (n < 0 || n >= getCount()) {
				return null;
			}
			return itemList[n];
		}

		public override ValueCollectionItem getItemAt(string key) {
			ValueCollectionItem val;
			itemMap.TryGetValue(key, out val);
			return val;
		}

		/// <summary>
		/// Each item's setValue result goes into a new list under that item's key. An item
		/// returning null gets an error entry without a key. The new list is returned in place of
		/// this one.
		/// </summary>
		public override Value setValue(string name, Value val, Context context) {
			ValueCollection res = new ValueList();

			foreach (ValueCollectionItem item in this) {
				Value v = item.getValue();
				Value assigned = v.setValue(name, val, context);
				if (assigned != null) {
					res.add(assigned, item.getKey());
				} else {
					res.add(new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Cannot assign to field {1} of value {2}", name, v), null);
				}
			}

			return res;
		}

		public override int Count {
			get {
				return getCount();
			}
		}
	}

}

/*
 * Holds named script values in a dictionary chained to a parent scope. getValue looks here first;
 * when the name is missing or maps to null, it asks the parent, so lookups walk outward toward the
 * root. setValue only ever writes to this scope's own dictionary. The constructors choose the
 * parent: the parameterless one uses VariableScopeRoot.rootScope, while the flagged ones use the
 * root only when asked and no parent is given. One constructor also copies initial values in.
 */
namespace de.selvovio.aurelio.core.script
{
	using System;
	using System.Collections.Generic;
	
	/// <summary> VariableScope
	/// </summary>
	public class VariableScope:Scope
	{
		
		public VariableScope()
		{
			parentScope = VariableScopeRoot.rootScope;
			valueMap = new Dictionary<System.String, Value>();
		}
		
		public VariableScope(Scope parent)
		{
			parentScope = parent;
			valueMap = new Dictionary<System.String, Value>();
		}
		
		public VariableScope(Scope pParent, bool useRootScope)
		{
			init(pParent, useRootScope, null);
		}
		/// <summary> Erstellt ein VariableScope welches die gegebenen Werte in die Map eintraegt.</summary>
		public VariableScope(Scope pParent, bool useRootScope, System.Collections.Generic.IDictionary<System.String, Value> valueMap)
		{
			init(pParent, useRootScope, valueMap);
		}

		private void  init(Scope pParent, bool useRootScope, System.Collections.Generic.IDictionary<System.String, Value> valueMap )
		{
			// init(null, false, ...) leaves no parent, so lookups end in this scope and return
			// null for unknown names.
			if (useRootScope && pParent == null)
				parentScope = VariableScopeRoot.rootScope;
			else
				parentScope = pParent;
			this.valueMap = new Dictionary<System.String, Value>();
			if (valueMap != null)
			{
				// Entries are copied into a new dictionary, so later changes to the passed map do
				// not reach this scope; the Value objects themselves are shared.
				System.Collections.IEnumerator itValList = valueMap.GetEnumerator();
				while (itValList.MoveNext())
				{
					System.Collections.Generic.KeyValuePair<string, Value> entry = new System.Collections.Generic.KeyValuePair<string, Value>();
					entry = (System.Collections.Generic.KeyValuePair<string, Value>) itValList.Current;
					this.valueMap[entry.Key] = entry.Value;
				}
			}
		}
		
		public virtual Value setValue(System.String name, Value val, Context context)
		{
			// Overwrites any existing value for the name and never touches the parent scope.
			valueMap[name] = val;
			
			return val;
		}
		
		public Value setValue(Value index, Value val, Context context)
		{
			return null;
		}
		
		public virtual Value getValue(System.String name, Context context)
		{
			Value oVal;
			valueMap.TryGetValue(name, out oVal);

			// A name stored with a null value counts as missing and falls through to the parent.
			if (oVal == null)
			{
				if (parentScope != null)
					return parentScope.getValue(name, context);
				else
					return null;
			}
			else
			{
				return(Value) oVal;
			}
		}
		
		public Value getValue(Value index, Context context)
		{
			return null;
		}
		
		public Scope getParentScope()
		{
			return parentScope;
		}
		
		public void  setParentScope(Scope parentScope)
		{
			this.parentScope = parentScope;
		}
		
		/// <summary>
		/// Returns the live dictionary, so a caller's changes alter this scope directly.
		/// </summary>
		public Dictionary<string, Value> getValueMap()
		{
			return valueMap;
		}

		public void clear()
		{
			// Removes only this scope's own entries; the parent chain is untouched.
			valueMap.Clear();
		}

        public Scope ParentScope { get { return getParentScope(); } set { setParentScope(value); } }
        public Dictionary<string,Value> ValueMap { get { return getValueMap(); } }
		
		private Dictionary<System.String, Value> valueMap;
		private Scope parentScope = null;
	}
}

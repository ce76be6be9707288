/*
 * Script variable scope that answers lookups from a bound Record first. The name recordtype yields
 * the record's name, and any other name that matches a record field yields that field's value.
 * Names not found there fall back to this scope's own variables and then to the parent chain. The
 * constructor fills its own variables from the Chars codes.
 */
namespace de.selvovio.aurelio.core.connectivity.lowlevel
{
	using System;
	using VariableScope = de.selvovio.aurelio.core.script.VariableScope;
	using Chars = de.selvovio.aurelio.core.util.Chars;
	
	/// <summary> RecordScope
	/// </summary>
	public class RecordScope:VariableScope
	{
		private Record record;

		public RecordScope()
		{
			foreach (string s in Chars.getCodes())
			{
				// Drops the first and last character of each code and lowercases the rest to form
				// the variable name. The stored value is the code passed through
				// Chars.unescapeString.
				string name = s.Substring(1, (s.Length - 1) - (1));
				setValue(name.ToLower(), new core.script.datatypes.ValueString(Chars.unescapeString(s)), null);
			}
		}
		/// <summary> ueberschreibt getValue, damit Properties 
		/// auf den Record-Inhalt zurueckgreifen.</summary>
		public override de.selvovio.aurelio.core.script.Value getValue(System.String name, de.selvovio.aurelio.core.script.Context context)
		{
			if (record != null)
			{
				// Matched case-insensitively; a null record name yields an empty string.
				if (name.Equals("recordtype", StringComparison.OrdinalIgnoreCase))
				{
					System.String mName = record.getName();
					return new core.script.datatypes.ValueString(mName == null?"":mName);
				}
				if (record.getFields() != null)
				{
					de.selvovio.aurelio.core.script.Value val ;
					// Field lookup uses the field dictionary's own key comparison, unlike
					// recordtype. A field with a null value falls through to the scope's
					// variables.
					record.getFields().TryGetValue(name, out val);
					if (val != null)
						return val;
				}
			}
			return base.getValue(name, context);
		}

		public override de.selvovio.aurelio.core.script.Value setValue(System.String name, de.selvovio.aurelio.core.script.Value val, de.selvovio.aurelio.core.script.Context context)
		{
			return base.setValue(name, val, context);
		}
		
		public Record getRecord()
		{
			return record;
		}
		
		public void  setRecord(Record record)
		{
			this.record = record;
		}

		public Record Record { get { return getRecord(); } set { setRecord(value); } }
	}
}

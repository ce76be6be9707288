using System;
using de.selvovio.aurelio.core.script;

namespace de.selvovio.aurelio.core.script.ruleengine
{
	/// <summary>
	/// A named value that a rule package binds in its own scope when the parameter is added.
	/// </summary>
	public class RulePackageParameter
	{

	    public RulePackageParameter(String name, Value val)
		{
			this.name = name;
			this.val = val;
		}
		
		public String getName()
		{
			return name;
		}
		
		public Value getVal()
		{
			return val;
		}

		private String name;
	    private Value val;
	}
}

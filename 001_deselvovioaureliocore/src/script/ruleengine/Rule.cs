/*
 * A named rule that is itself a script value and evaluates by passing the caller's scope, context
 * and preferred type on to its expression.
 */
using System;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.ruleengine
{
	/// <summary>
	/// This class represents a single rule
	/// </summary>
	public class Rule:Value
	{

	    /// <summary>
	    /// No source location is recorded for a rule.
	    /// </summary>
	    public Rule(String name, Value expression) : base(null)
		{
			this.expression = expression;
			this.name = name;
		}
		
		public Value getExpression()
		{
			return expression;
		}
		
		public void  setExpression(Value expression)
		{
			this.expression = expression;
		}
		
		public String getName()
		{
			return name;
		}
		
		public void  setName(String name)
		{
			this.name = name;
		}

		/// <summary>
		/// The rule adds nothing of its own to the result, so an invalid expression result reaches
		/// the caller, such as RulePackage, unchanged.
		/// </summary>
		public override Value evaluate(Scope scope, Context context, Type preferredType)
		{
			return expression.evaluate(scope, context, preferredType);
		}

	    private Value expression;
		private String name;

	    /// <summary>
	    ///             The expression to evaluate
	    /// </summary>
	    public Value Expression
	    {
            get { return getExpression(); }
            set { setExpression(value); }
	    }

	    /// <summary>
	    ///             The name 
	    /// </summary>
	    public String Name
	    {
            get { return getName(); }
            set { setName(value); }
	    }
	}
}

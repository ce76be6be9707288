using de.selvovio.aurelio.core.script.datatypes;
namespace de.selvovio.aurelio.core.script.functions
{

	/// <summary> While loop. Runs a part of an expression as long as
	/// a specified condition holds. 
	/// </summary>
	/// <returns> The result of executing the while loop or invalid if an error occurs.
	/// <br/><h4>Syntax:</h4>
	/// while &lt;condition&gt; do &lt;expression&gt;
	/// </returns>
	public class FunctionWhile:Function
	{

        /// <summary>
        /// Both parameters have a null type, so they arrive unevaluated and are re-evaluated here
        /// on every iteration.
        /// </summary>
        public FunctionWhile():base("while", new FunctionSignature("condition", null, "statement", null))
		{ }
	
        public override Value apply(System.Collections.Generic.IList<Value> args , Scope scope , Context context)
		{
			Value condition = args[0];
			Value statement = args[1];
			Value val = null;
			Value retVal = null;
			bool done = false;
			
			// The condition is evaluated once before the loop and again after every body run, so a
			// false first condition never runs the body.
			val = condition.evaluate(scope, context, typeof(ValueBoolean));
			while (!done)
			{
				if (val is ValueInvalid)
					return val;
				if (!(typeof(ValueBoolean).IsAssignableFrom(val.GetType())))
					return new ValueInvalid(null , ValueInvalid.SEV_ERROR, "while condition does not evaluate to a boolean: {1}" , new object[]{val});
				ValueBoolean vb = (ValueBoolean) val;
				if (vb.isTrue())
				{
					retVal = statement.evaluate(scope, context);
					// An invalid body result stops the loop at once and is returned.
					if (retVal is ValueInvalid)
						return retVal;
					val = condition.evaluate(scope, context, typeof(ValueBoolean));
				}
				else
				{
					done = true;
				}
			}
         
			// The result is the value of the last body run. If the body never ran, false is
			// returned, located over the whole loop text.
			if (retVal != null)
				return retVal;
			return new ValueBoolean(false ,new Location(condition.getLocation(), statement.getLocation()));
		}
	
		public override System.String ToString(System.Collections.Generic.IList<Value> args)
		{
			Value condition = args[0];
			Value statement = args[1];
			return "while " + condition + " do " + statement;
		}
	}
}

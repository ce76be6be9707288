/*
 * Groups rules with a set of named parameters and runs them against a caller's scope. Parameters
 * are written into the package's own variable scope as they are added. Evaluation combines that
 * scope with the caller's and then runs each rule in the order it was added.
 */
using System;
using System.Collections.Generic;
using log4net;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.script.ruleengine
{
	public class RulePackage:Value
	{

	    public RulePackage(String name) : base(null)
	    {
	        this.name = name;
	        scope = new VariableScope();
	        rules = new List<Rule>();
	        rulePackageParameters = new List<RulePackageParameter>();
	    }

		/// <summary>
		/// Every rule runs even if an earlier one fails. The result is the value of the last rule,
		/// or null for an empty package. The preferred return type is passed to every rule.
		/// </summary>
		public override Value evaluate(Scope scope, Context context, Type preferredReturnType)
		{
			Scope combinedScope = new CombinedScope(scope, this.scope);
			Value result = null;
			// loop over rules in the rule package
			foreach(Rule rule in rules)
			{
				result = applyRule(rule, combinedScope, context, preferredReturnType);
			}
			return result;
		}

		protected Value applyRule(Rule rule, Scope combinedScope, Context context, Type preferredType)
		{
			Value result = rule.evaluate(combinedScope, context, preferredType);
			// A failure is only logged, with the package and rule names; the ValueInvalid is still
			// returned to evaluate.
			if (result is ValueInvalid)
			{
				logger.Error(new LocalizedErrorMessage("AU-RU-E001", "Error running rule {0}/{1}: {2}",
				                                       name, rule.getName(), result));
			}
			return result;
		}
		
		public void  addRule(Rule rule)
		{
			rules.Add(rule);
		}
		
		public void  addRulePackageParameter(RulePackageParameter rulePackageParameter)
		{
			rulePackageParameters.Add(rulePackageParameter);
			// The value is stored under the parameter's name when it is added, with no context.
			scope.setValue(rulePackageParameter.getName(), rulePackageParameter.getVal(), null);
		}
		
		public String getName()
		{
			return name;
		}
		
		public void  setName(String name)
		{
			this.name = name;
		}
		
		
		public String getRulePackageNo()
		{
			return rulePackageNo;
		}

	    public void setRulePackageNo(String rulePackageNo)
		{
			this.rulePackageNo = rulePackageNo;
		}

		// list of rules of this rule package
		protected IList<Rule> rules;
		// list of rule package parameter
		protected IList<RulePackageParameter> rulePackageParameters;
		/// <summary>
		/// Holds parameter values and is combined with the caller's scope on each evaluation.
		/// </summary>
		protected Scope scope;
		private string rulePackageNo;
		private String name;
	    private static ILog logger = LogManager.GetLogger(typeof (RulePackage));

	    /// <summary>
	    ///      The name
	    /// </summary>
	    public String Name
	    {
            get { return getName(); }
            set { setName(value); }
	    }

	    /// <summary>
	    ///             The rulePackageNo
	    /// </summary>
	    public string RulePackageNo
	    {
            get { return getRulePackageNo(); }
            set { setRulePackageNo(value); }
	    }
	}
}

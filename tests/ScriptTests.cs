/*
 * Tests the script language. ValueParser turns text into a Value, or into a ValueInvalid whose
 * text gives the syntax error, and the parsed value is then evaluated against a variable scope and
 * a Context.
 */
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.parser;
using de.selvovio.aurelio.core.script.ruleengine;
using Xunit;

namespace labM.Tests
{
    public class ScriptTests
    {
        private static Value Eval(string text, Scope scope)
        {
            // Checking the parse first makes a syntax error fail here, with the ValueInvalid,
            // instead of during evaluation.
            Value parsed = new ValueParser().parse(text);
            Assert.IsNotType<ValueInvalid>(parsed);
            return parsed.evaluate(scope, new Context(), null);
        }

        [Fact]
        public void ParsedExpressionIsEvaluated()
        {
            // x is set to 3 before the condition is evaluated, and 3 > 2 makes the result 'big'.
            Value result = Eval("x := 3; if x > 2 then 'big' else 'small'", new VariableScope(VariableScopeRoot.rootScope));
            Assert.Equal("big", ((ValueString)result).getVal());
        }

        [Fact]
        public void RulePackageRunsItsRulesWithItsParameters()
        {
            // The parameter limit is 10, so the rule "double" sets y to 20, and the rule "check"
            // then sees y > 15 and yields 'high'. This only works if the rules run in the order
            // they were added and share the parameter's scope.
            RulePackage package = new RulePackage("limits");
            package.addRulePackageParameter(new RulePackageParameter("limit", new ValueNumeric(10, null)));
            package.addRule(new Rule("double", new ValueParser().parse("y := limit * 2")));
            package.addRule(new Rule("check", new ValueParser().parse("if y > 15 then 'high' else 'low'")));
            Value result = package.evaluate(new VariableScope(VariableScopeRoot.rootScope), new Context(), null);
            Assert.Equal("high", ((ValueString)result).getVal());
        }

        [Fact]
        public void TokenLeftAfterTheExpressionIsAnError()
        {
            // "1 + 2" is a complete expression, so the leftover "3" has to make the whole parse
            // invalid.
            Value parsed = new ValueParser().parse("1 + 2 3");
            Assert.IsType<ValueInvalid>(parsed);
            Assert.Contains("unexpected token '3' after expression", parsed.ToString());
        }

        [Fact]
        public void HexLiteralReadsLowerCaseDigitsAndTheFull32BitRange()
        {
            Scope scope = new VariableScope(VariableScopeRoot.rootScope);
            // 0x1f is 31, and adding 1 gives 32.
            Assert.Equal(32.0, ((ValueNumeric)Eval("0x1f + 1", scope)).getVal());
            // 0xFFFFFFFF is 4294967295, the largest unsigned 32-bit value.
            Assert.Equal(4294967295.0, ((ValueNumeric)Eval("0xFFFFFFFF", scope)).getVal());
        }
    }
}

/*
 * Builds one shared scope holding the script language's constants and built-in functions,
 * registered by name. The private constructor runs once, for the static rootScope field, so every
 * user of rootScope sees the same values and the same function instances; each built-in is a
 * single object reused by every call to it. The base constructor receives null, and every setValue
 * call here passes a null Context.
 */
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.script {
    /*
     * Scoped collection of values
     */
    public class VariableScopeRoot : VariableScope {
        /// <summary>
        /// Static readonly: assigned once during type initialisation, so the table is complete
        /// before any code can read rootScope.
        /// </summary>
        public static readonly VariableScopeRoot rootScope = new VariableScopeRoot();

        private VariableScopeRoot()
            : base(null) {

            // standard values
            setValue("true", new ValueBoolean(true), null);
            setValue("false", new ValueBoolean(false), null);
            // "unknown" is the third ValueBoolean state: 0 makes it neither true nor false, and it
            // prints as unknown.
            setValue("unknown", new ValueBoolean(0), null);
            // null is bound to a ValueNull, the same kind of value functionApply uses to pad
            // omitted optional arguments.
            setValue("null", new ValueNull(), null);

            // math functions
            setValue("abs", new FunctionUnaryMath(FunctionUnaryMath.FunctionAbs), null); // absolute value
            // The keys are the names a scope lookup such as Identifier.evaluate resolves; adding a
            // built-in means adding one more setValue line here with a new function instance.
            // FunctionUnaryMath is one class reused for abs, ceil, cos, exp, floor, ln, log, sin,
            // sqrt and tan, with the chosen operation passed as a constant.
            setValue("any", new FunctionAny(), null);
            setValue("all", new FunctionAll(), null);
            setValue("asc", new FunctionAsc(), null);
            setValue("avg", new FunctionAvg(), null); // average of arguments
            setValue("cat", new FunctionCat(), null);
            setValue("ceil", new FunctionUnaryMath(FunctionUnaryMath.FunctionCeil), null);
            setValue("chr", new FunctionChr(), null);
            setValue("cos", new FunctionUnaryMath(FunctionUnaryMath.FunctionCos), null);
            setValue("crc", new FunctionCrc16(), null);
            setValue("defined", new FunctionDefined(), null);
            setValue("det", new FunctionDet(), null);
            setValue("difftime", new FunctionDiffTime(), null);
            setValue("either", new FunctionEither(), null);
            setValue("exec", new FunctionExec(), null);
            setValue("filecopy", new FunctionFileCopy(), null);
            setValue("exp", new FunctionUnaryMath(FunctionUnaryMath.FunctionExp), null);
            setValue("find", new FunctionFind(), null);
            setValue("findsort", new FunctionFindSort(), null);
            setValue("first", new FunctionFirst(), null);
            setValue("fit", new FunctionFit(), null);
            setValue("flatten", new FunctionFlatten(), null); // flattens an n-d list to a 1d list
            setValue("floor", new FunctionUnaryMath(FunctionUnaryMath.FunctionFloor), null);
            setValue("formatdatetime", new FunctionFormatDateTime(), null);
            setValue("formatstring", new FunctionFormatString(), null);
            setValue("gauss", new FunctionGauss(), null);
            setValue("guid", new FunctionGuid(), null);
            setValue("if", new FunctionIf(), null);
            setValue("join", new FunctionJoin(), null);
            setValue("left", new FunctionLeft(), null);
            setValue("length", new FunctionLength(), null);
            setValue("ln", new FunctionUnaryMath(FunctionUnaryMath.FunctionLn), null);
            setValue("log", new FunctionUnaryMath(FunctionUnaryMath.FunctionLog), null);
            setValue("ltrim", new FunctionLTrim(), null);
            setValue("match", new FunctionMatch(), null);
            setValue("max", new FunctionMax(), null);
            setValue("min", new FunctionMin(), null);
            setValue("mklist", new FunctionMkList(), null);
            setValue("not", new FunctionNot(), null);
            setValue("now", new FunctionNow(), null);
            setValue("polynom", new FunctionPolynom(), null);
            setValue("random", new FunctionRandom(), null);
            setValue("readlist", new FunctionReadList(), null);
            setValue("relate", new FunctionRelate(), null);
            setValue("right", new FunctionRight(), null);
            setValue("round", new FunctionRound(), null);
            setValue("rtrim", new FunctionRTrim(), null);
            setValue("select", new FunctionSelect(), null);
            setValue("sin", new FunctionUnaryMath(FunctionUnaryMath.FunctionSin), null);
            setValue("sort", new FunctionSort(), null);
            setValue("sqrt", new FunctionUnaryMath(FunctionUnaryMath.FunctionSqrt), null); // square root
            setValue("stddev", new FunctionStdDev(), null);
            setValue("strlen", new FunctionStrlen(), null);
            setValue("substr", new FunctionSubStr(), null);
            setValue("sum", new FunctionSum(), null);
            setValue("tail", new FunctionTail(), null);
            setValue("tan", new FunctionUnaryMath(FunctionUnaryMath.FunctionTan), null);
            setValue("tonumeric", new FunctionToNumeric(), null);
            setValue("tostring", new FunctionToString(), null);
            setValue("trim", new FunctionTrim(), null);
            setValue("typeof", new FunctionTypeOf(), null);
            setValue("unique", new FunctionUnique(), null);
            setValue("variance", new FunctionVariance(), null);
            setValue("while", new FunctionWhile(), null);
            setValue("val", new FunctionVal(), null);
        }
    }
}

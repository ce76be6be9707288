/*
 * Applies one fixed one-argument math operation to a numeric script value. The constructor chooses
 * the operation with one of the integer codes below and keeps it in iOperator, so each instance
 * stands for a single operation, although every instance has the name "unarymath". apply computes
 * a double and returns an invalid value for arguments outside the domain of log, ln and sqrt.
 * Otherwise it writes the result into a duplicate of the argument. ToString renders the operation
 * as script text, with minus as a prefix and the others as calls.
 */
using de.selvovio.aurelio.core.script.datatypes;
namespace de.selvovio.aurelio.core.script.functions
{

	/// <summary> Unary math operations . </summary>
	/// <returns> Standard unary math operations: MINUS, SIN, COS, TAN , EXP , LOG , LN , SQRT , ABS , CEIL , FLOOR
	/// </returns>
	public class FunctionUnaryMath:Function
	{
		/// <summary>
		/// Operation codes passed to the constructor. apply and ToString both switch on them, so a
		/// new operation needs a case in both switches.
		/// </summary>
		public const int FunctionMinus = 1;
		public const int FunctionSin = 2;
		public const int FunctionCos = 3;
		public const int FunctionTan = 4;
		public const int FunctionExp = 5;
		public const int FunctionLog = 6;
		public const int FunctionLn = 7;
		public const int FunctionSqrt = 8;
		public const int FunctionAbs = 9;
		public const int FunctionCeil = 10;
		public const int FunctionFloor = 11;
		
		/// <summary>
		/// Code of the operation this instance performs. A value that matches no case makes apply
		/// yield 0.0 and ToString an error text.
		/// </summary>
		private int iOperator = 0;

		public FunctionUnaryMath(int type):base("unarymath",new FunctionSignature("num",typeof(ValueNumeric)))
		{
			iOperator = type;
		}

		public override Value apply(System.Collections.Generic.IList<Value> args , Scope scope , Context context)
		{
			ValueNumeric arg = (ValueNumeric) args[0];
			double val = arg.getVal();
			double newVal = 0.0;
			switch (iOperator)
			{
				case FunctionSin: 
					
					newVal = System.Math.Sin(val);
					break;
				
				case FunctionCos: 
					
					newVal = System.Math.Cos(val);
					break;
				
				case FunctionTan: 
					
					newVal = System.Math.Tan(val);
					break;
				
				case FunctionExp: 
					
					newVal = System.Math.Exp(val);
					break;
				
				case FunctionLog: 
					// Log and ln reject zero and negative arguments, while sqrt rejects only
					// negative ones, so sqrt(0) is 0 but log(0) is invalid.
					if (val <= 0.0)
						return new ValueInvalid(null , ValueInvalid.SEV_ERROR, "Log: Result undefined");
					// Base-10 logarithm built from natural logarithms: log(100) = ln 100 / ln 10 =
					// 2.
					newVal = System.Math.Log(val) / System.Math.Log(10.0);
					break;
				
				case FunctionLn: 
					if (val <= 0.0)
						return new ValueInvalid(null , ValueInvalid.SEV_ERROR, "Ln: Result undefined");
					newVal = System.Math.Log(val);
					break;
				
				case FunctionSqrt: 
					if (val < 0.0)
						return new ValueInvalid(null , ValueInvalid.SEV_ERROR, "Sqrt: Result undefined");
					newVal = System.Math.Sqrt(val);
					break;
				
				case FunctionAbs: 
					newVal = System.Math.Abs(val);
					break;
				
				case FunctionCeil: 
					newVal = System.Math.Ceiling(val);
					break;

                case FunctionFloor:
                    newVal = System.Math.Floor(val);
                    break;
				
				case FunctionMinus: 
					newVal = - val;
					break;
				
				default: 
					newVal = 0.0;
					break;
				
			}
			// The result goes into a duplicate of the argument rather than a new ValueNumeric, so
			// the argument's runtime type and whatever else duplicate carries over are kept.
			// setVal acts on the duplicate, not on the argument.
			Value retVal = arg.duplicate();
			if (!(typeof(ValueNumeric).IsAssignableFrom(retVal.GetType())))
				return new ValueInvalid(null , ValueInvalid.SEV_ERROR, "FunctionUnaryMath: cannot duplicate {1}" , new object[]{arg});
			ValueNumeric retValNum = (ValueNumeric) retVal;
			retValNum.setVal(newVal);
			return retValNum;
		}

		public override System.String ToString()
		{
			return ToString(null);
		}
		
		/// <summary>
		/// With null args only the name is returned, e.g. "sin". With args the first one is
		/// appended in parentheses, "sin(x)", and an empty list gives "sin()".
		/// </summary>
		public override System.String ToString(System.Collections.Generic.IList<Value> args)
		{
			System.String fName;
			switch (iOperator)
			{
				
				case FunctionSin:  
					fName = "sin";
					break;
				
				case FunctionCos:  
					fName = "cos";
					break;
				
				case FunctionTan:  
					fName = "tan";
					break;
				
				case FunctionExp:  
					fName = "exp";
					break;
				
				case FunctionLog:  
					fName = "log";
					break;
				
				case FunctionLn:  
					fName = "ln";
					break;
				
				case FunctionSqrt:  
					fName = "sqrt";
					break;
				
				case FunctionAbs:  
					fName = "abs";
					break;
				
				case FunctionCeil:  
					fName = "ceil";
					break;

                case FunctionFloor:
                    fName = "floor";
                    break;
				
				// Minus is rendered as a prefix without parentheses, e.g. "-x", and returns early
				// so the parenthesis step below is skipped.
				case FunctionMinus:  
					fName = "-";
                    if(args != null && args.Count > 0)
						fName += args[0];
					return fName;
				
				default:  
					fName = "Error in FunctionUnarymath";
					break;
				
			}
			if (args != null)
			{
				fName += "(";
                if (args.Count > 0)
					fName += args[0];
				fName += ")";
			}
			return fName;
		}
	}
}

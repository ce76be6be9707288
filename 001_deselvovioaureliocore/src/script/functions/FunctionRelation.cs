using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.proxy;
namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// base implementation of ==,&lt; and &gt;
	/// </summary>
	public class FunctionRelation :  Function
	{
		public const int EQUAL = 1;
		public const int NOT_EQUAL = 2;
		public const int GREATER_EQUAL = 3;
		public const int SMALLER_EQUAL = 4;
		public const int SMALLER = 5;
		public const int GREATER = 6;

		private int rt;

		/// <param name="_operator_">   of the relation </param>
		public  FunctionRelation(int _operator_):base(null,new  FunctionSignature("a",typeof(Value),"b",typeof(Value)))
		{
			rt = _operator_;
		}

		public override Value apply(IList<Value>  args, Scope scope, Context context)
		{
			return apply(args[0], rt, args[1], scope, context);
		}
		/// <param name="rt">   how to apply the relation
		/// </param>
		/// <returns> the result of the application
		/// 
		/// </returns>
		public static Value apply(Value v1, int rt, Value v2, Scope scope, Context context)
		{

			// When either side is a collection, comparison goes to that collection's compareAll,
			// which gets both operands unchanged.
			if (v1 is ValueCollection)
			{
				return ((ValueCollection) v1).compareAll(v1, rt, v2, scope, context);
			}
			if (v2 is ValueCollection)
			{
				return ((ValueCollection) v2).compareAll(v1, rt, v2, scope, context);
			}

			// If operators can compare directly (e.g ValueNull)
			int result = compare(v1, rt, v2, scope, context);
			// -99 is the marker for values that cannot be compared.
			if (result == - 99)
			{
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Cannot compare values {1} and {2}", v1, v2);
			}

			return new ValueBoolean(result, new Location(v1.getLocation(), v2.getLocation()));
		}

		public override string ToString(IList<Value> args)
		{
			Value left = args[0];
			Value right = args[1];
			return left.ToString() + relationTypeToString(rt) + right.ToString();
		}

		public static string relationTypeToString(int rt)
		{
			string txt = "";
			switch (rt)
			{
			case FunctionRelation.EQUAL:
				txt = " = ";
				break;

			case FunctionRelation.NOT_EQUAL:
				txt = " != ";
				break;

			case FunctionRelation.SMALLER:
				txt = " < ";
				break;

			case FunctionRelation.SMALLER_EQUAL:
				txt = " <= ";
				break;

			case FunctionRelation.GREATER:
				txt = " > ";
				break;

			case FunctionRelation.GREATER_EQUAL:
				txt = " >= ";
				break;

			default:
				txt = " ??? ";
				break;
			}
			return txt;

		}


		/// <summary>
		/// returns 1 if true        
		/// </summary>
		public static int compare(Value v1, int rt, Value v2, Scope pScope, Context pContext)
		{
			int res = doCompare(v1, rt, v2);
			if (res == - 99)
			{
				Value vv1;
				Value vv2;
				// ObjectProxies can be compared to different Proxies, nothing else can. 
				// We want to calculate e.g. 1 = 010 AND  010  = OBJ.ID , thus converting what can be converted
				if ((v1 is ValueObjectProxy) && (v2 is ValueObjectProxy))
				{
					vv1 = v1;
					vv2 = v2;
				}
				else if (v1 is ValueObjectProxy)
				{
					vv1 = v1.evaluate(pScope, pContext, v2.GetType());
					vv2 = v2;
				}
				else if (v2 is ValueObjectProxy)
				{
					vv1 = v1;
					vv2 = v2.evaluate(pScope, pContext, v1.GetType());
				}
				else
				{
					// Two non-proxy values of different types are both converted to numbers before
					// a second try, so "010" can compare equal to 1.
					vv1 = v1.evaluate(pScope, pContext, typeof(ValueNumeric));
					vv2 = v2.evaluate(pScope, pContext, typeof(ValueNumeric));
				}
				if ((vv1 is ValueInvalid) || (vv2 is ValueInvalid))
				{
					return - 99;
				}
				res = doCompare(vv1, rt, vv2);
			}
			return res;
		}

		/// <summary>
		/// does call compare on any operand, supports calculation of null types
		/// </summary>
		private static int doCompare(Value v1, int rt, Value v2)
		{
			if (v1 is ValueNull)
			{
				return v1.compare(v1, rt, v2);
			}

			if (v2 is ValueNull)
			{
				return v2.compare(v1, rt, v2);
			}

			if (v2.GetType().IsAssignableFrom(v1.GetType()))
			{
				return v1.compare(v1, rt, v2);
			}

			if (v1.GetType().IsAssignableFrom(v2.GetType()))
			{
				return v2.compare(v1, rt, v2);
			}
			return - 99;
		}

		/// <returns> Returns the rt.
		/// </returns>
		public int getRelationType()
		{
			return rt;
		}

		/// <summary>
		/// Returns the rt. </summary>
		public int RelationType
		{
			get
			{
				return getRelationType();
			}
		}
	}
}

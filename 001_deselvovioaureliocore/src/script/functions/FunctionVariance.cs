/*
 * Computes the sample variance of a list of numbers. FunctionAvg supplies the mean through
 * FunctionCall.functionApply. Each item is then evaluated as a number, and its squared distance
 * from the mean is added to a sum. The sum is divided by the item count minus one.
 */
using de.selvovio.aurelio.core.script.datatypes;
namespace de.selvovio.aurelio.core.script.functions
{

	/// <summary> Returns the variance of all numeric entries of the specified list.
	/// <br/>If the list does not contain all numeric entries an invalide is
	/// <br/>returned.
	/// <p>Example:
	/// <br/> variance(list(5 ,6))-> 1/2
	/// </summary>
	public class FunctionVariance:Function
	{
		public FunctionVariance():base("variance",new FunctionSignature("list",typeof(ValueCollection)))
		{ }
	
        public override Value apply(System.Collections.Generic.IList<Value> args , Scope scope , Context context)
		{
			ValueCollection vc = (ValueCollection) args[0];
			// With fewer than two items the final divisor would be zero or negative.
			if (vc.getCount() < 2)
			{
				return new ValueInvalid(null , ValueInvalid.SEV_ERROR, "variance: list {1} must contain at least 2 numbers" , new object[]{vc});
			}
			System.Collections.Generic.IList<Value> funcArgs = new System.Collections.Generic.List<Value>();
            funcArgs.Add(vc);
			Function avgFunc = new FunctionAvg();
            Value avg = FunctionCall.functionApply(avgFunc, funcArgs, scope, context);
		
			// A mean that is not numeric, such as an invalid value from FunctionAvg, is passed
			// back unchanged.
			if (!(typeof(ValueNumeric).IsAssignableFrom(avg.GetType())))
				return avg;
			ValueNumeric avgNum = (ValueNumeric) avg;
			double avgVal = avgNum.getVal();
			double variance = 0.0;
			long count = 0;
			System.Collections.Generic.IEnumerator<ValueCollectionItem> iter = vc.GetEnumerator();
			while (iter.MoveNext())
			{
				ValueCollectionItem vci = (ValueCollectionItem) iter.Current;
				// Items are evaluated again here. The first item that does not evaluate to a
				// number stops the computation with an invalid value.
				Value v = vci.getValue().evaluate(scope, context, typeof(ValueNumeric));
				if (!(typeof(ValueNumeric).IsAssignableFrom(v.GetType())))
				{
					return new ValueInvalid(null , ValueInvalid.SEV_ERROR, "variance: error in list. Item {1} is not a number" , new object[]{v});
				}
				ValueNumeric vn = (ValueNumeric) v;
				double val = vn.getVal();
				variance += (val - avgVal)*(val - avgVal);
				count++;
			}
			// Dividing by n - 1 gives the sample variance. For 5 and 6 the mean is 5.5, the
			// squared distances sum to 0.25 + 0.25 = 0.5, and 0.5 / 1 = 0.5.
			variance /= count - 1.0;
			return new ValueNumeric(variance);
		}
	}
}

/*
 * A script value for null that evaluates to itself and prints "null". Any two ValueNull instances
 * are equal, which is why the hash is the constant 0. compare answers only when at least one
 * operand is ValueNull, returning 1 for true and -1 for false; relation codes outside 1 to 6 give
 * -1.
 */
using System;
namespace de.selvovio.aurelio.core.script.datatypes
{
	public class ValueNull:Value
	{
		public ValueNull()
		{
		}
		
		public override Value evaluate(Scope scope, Context context, System.Type preferredReturnType)
		{
			return this;
		}
		
		public override string ToString()
		{
			return "null";
		}
		
		public override int compare(Value v1, int relationType, Value v2)
		{
			bool n1 = v1 is ValueNull;
			bool n2 = v2 is ValueNull;
			// When neither operand is null, 0 is returned, the same result
			// ValueMeasurement.compare gives when it cannot compare.
			if (!n1 && !n2)
			{
				return 0;
			}
			bool val = false;
			switch (relationType)
			{
				
				case 1: 
					val = n1 == n2;
					break;
				
				case 2: 
					val = n1 != n2;
					break;
				
				case 3: 
					val = n2;
					break;
				
				case 4: 
					val = n1;
					break;
				
				case 5: 
					val = n1 && !n2;
					break;
				
				case 6: 
					val = !n1 && n2;
					break;
				
				default: 
					return -1;
				
			}
			return val?1:-1;
		}
		
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType())
			{
				return false;
			}
			return true;
		}
		
		public override int GetHashCode()
		{
			return 0;
		}
	}
}

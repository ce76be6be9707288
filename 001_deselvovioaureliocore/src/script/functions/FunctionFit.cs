/*
 * Fits a polynomial of the given degree to a list of (x, y) pairs by least squares. The points are
 * checked and copied into arrays, and the normal equations are built in a matrix with one extra
 * column for the right-hand side. FunctionGauss.gauss solves the system, and the coefficients are
 * returned as a list from the constant term upward.
 */
using de.selvovio.aurelio.core.script.datatypes;
using System;
using System.Collections.Generic;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// Functionclass for fitting a polynomial value interpolation
	/// </summary>
	public class FunctionFit : Function
	{
		public FunctionFit()
			: base("fit", new FunctionSignature("list", typeof(ValueCollection), "number", typeof(ValueNumeric)))
		{
		}

		/// <summary>
		/// Polynomial interpolation
		/// </summary>
		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueCollection list = (ValueCollection)args[0];
			ValueNumeric n = (ValueNumeric)args[1];

			//get "degree" as int
			int curvedegree = (int)n.getVal();

			// Rejects a degree of FunctionGauss.GAUSS_MAX_MATRIX_ROWS or more before any point is
			// read.
			if (curvedegree >= FunctionGauss.GAUSS_MAX_MATRIX_ROWS)
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "fit: degree must be less than 100");

			//Get number of points
			int num_of_values = list.getCount();

			//Sanity Check
			if (num_of_values < 2)
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "fit: Need at least two points");

			double[] px = new double[FunctionGauss.GAUSS_MATRIX_SIZE];
			double[] py = new double[FunctionGauss.GAUSS_MATRIX_SIZE];
			// Points are stored from index 1 on, to match the 1-based loops that build the matrix.
			int j = 1;
			foreach (ValueCollectionItem vci in list)
			{
				if (list.getCount() > FunctionGauss.GAUSS_MAX_MATRIX_ROWS)
				{
					return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "List must not contain more than 100 entries");
				}

				Value v = vci.getValue();

				System.Type t = v.GetType();
				if (!typeof(ValueCollection).IsAssignableFrom(t))
					// not list
					return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "fit: List must contain pairs of coordinates!");

				ValueCollection pair = (ValueCollection)v;

				if (pair.getCount() != 2)
					return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "fit: List must contain pairs of coordinates!");

				Value x = pair.getValueAt(0).evaluate(scope, context, typeof(ValueNumeric));
				Value y = pair.getValueAt(1).evaluate(scope, context, typeof(ValueNumeric));

				if (!typeof(ValueNumeric).IsAssignableFrom(x.GetType()) ||
					!typeof(ValueNumeric).IsAssignableFrom(y.GetType())
					)
					return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "fit: Sub-list {1} must contain two numbers", pair);

				ValueNumeric vxn = (ValueNumeric)x;
				ValueNumeric vyn = (ValueNumeric)y;
				px[j] = vxn.getVal(); //x-value
				py[j] = vyn.getVal(); //y-value
				j++;
			}//matrix filled

			//create matrix
			double[,] m = new double[FunctionGauss.GAUSS_MATRIX_SIZE, FunctionGauss.GAUSS_MATRIX_SIZE];

			int vars = curvedegree + 1;

			//clear matrix
			for (int i = 1; i <= vars; i++)
			{
				for (j = 1; j <= vars + 1; j++)
				{
					m[i, j] = 0;
				}
			}

			//now fill matrix
			for (int i = 1; i <= vars; i++)
			{
				for (j = 1; j <= num_of_values; j++)
				{
					for (int k = 1; k <= vars; k++)
					{
						// Entry (i, k) sums x to the power i + k - 2 over all points, and the last
						// column sums y times x to the power i - 1, so row i belongs to the
						// coefficient of x^(i-1).
						int potenz = (i - 1 + k - 1);
						m[i, k] = m[i, k] + Math.Pow(px[j], potenz);
					}

					double temp = Math.Pow(px[j], i - 1);
					m[i, vars + 1] = m[i, vars + 1] + py[j] * temp;
				}
			}//matrix filled

			//Call Gauss routine to solve for the coefficients
			if (FunctionGauss.gauss(vars, m) == 0)
			{
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "fit: Internal Error");
			}

			ValueCollection result = new ValueList();
			for (int i = 1; i <= vars; i++)
			{
				// The result is read from the right-hand column after gauss. For degree 1 and
				// points (0,1),(1,3), the system is 2a+b=4 and a+b=3, which gives (1, 2), that is
				// y = 1 + 2x.
				result.add(new ValueNumeric(m[i, vars + 1]), null);
			}

			return result;
		}
	}
}

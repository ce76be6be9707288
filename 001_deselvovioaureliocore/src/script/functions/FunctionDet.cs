/*
 * Computes a determinant from a list of row lists. It checks that the matrix is square with
 * between 2 and FunctionGauss.GAUSS_MAX_MATRIX_ROWS rows and evaluates every entry to a number. It
 * then copies the entries into a fixed-size array and hands that to FunctionGauss.gauss together
 * with the dimension.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// Computes the determiant to a matrix given as a 2-dim list.
	/// </summary>
	/// <returns>the determiant</returns>
	public class FunctionDet : Function
	{
		public FunctionDet() : base("det", new FunctionSignature("matrix", typeof (ValueCollection))){ }
		
		
		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			double[,] matrix = new double[FunctionGauss.GAUSS_MATRIX_SIZE,FunctionGauss.GAUSS_MATRIX_SIZE];
			for (var i = 0; i < FunctionGauss.GAUSS_MATRIX_SIZE; i++)
			{
				for (var j = 0; j < FunctionGauss.GAUSS_MATRIX_SIZE; j++)
				{
					// Every cell starts as -99, and only the cells of the given matrix are
					// overwritten below.
					matrix[i, j] = -99;
				}			                     
			}
			
			var rownum = 1;
			ValueCollection rows = (ValueCollection) args[0];
			if (rows.getCount() <= 1)
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "det: Matrix must contain at least 2 rows");
			if (rows.getCount() > FunctionGauss.GAUSS_MAX_MATRIX_ROWS)
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "det: Matrix must contain less than {1} rows", 
				                        new ValueNumeric(FunctionGauss.GAUSS_MAX_MATRIX_ROWS));
			// The row count is the expected column count, so the first row must have as many
			// entries as there are rows.
			var cols = rows.getCount();
			int usedcols = -1;
			
			// iterate over all rows
			foreach (var rc in rows)
			{
				Value rv = rc.getValue();
				if (!typeof (ValueCollection).IsAssignableFrom (rv.GetType()))
					return new ValueInvalid(null, ValueInvalid.SEV_ERROR, 
					                        "det: Parameter 1 is no Matrix");
				var row = (ValueCollection) rv;

				if (usedcols == -1)
				{
					usedcols = row.getCount();
					if (usedcols != cols)
						return new ValueInvalid (null, 1, "det: Square matrix expected");
				}
				else
				{
					// Later rows are compared with the first row's length, and rownum in the
					// message is the 1-based row number.
					if (usedcols != row.getCount())
						return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "det: Wrong No. of elements in row {1} of the given matrix",
						                        new ValueNumeric(rownum));
				}
				var colnum = 1;
				
				// iterate over all columns (columns)
				foreach (ValueCollectionItem vci in row)
				{
					Value cv =  vci.getValue().evaluate (scope, context, typeof (ValueNumeric));
					if (!typeof (ValueNumeric).IsAssignableFrom (cv.GetType()))
						return new ValueInvalid(null, ValueInvalid.SEV_ERROR, 
						                        "det: Cannot evaluate {1} to a number",
						                        cv);
					ValueNumeric vn = (ValueNumeric) cv;
					// Entries are stored from index 1 on, so ((1,2),(3,4)) fills matrix[1,1]=1,
					// [1,2]=2, [2,1]=3 and [2,2]=4, and gauss receives cols = 2.
					matrix[rownum, colnum] = vn.getVal();
					colnum++;
				}
				rownum++;
			}
			double result = FunctionGauss.gauss(cols, matrix);

			return new ValueNumeric(result);
		}
	}
}

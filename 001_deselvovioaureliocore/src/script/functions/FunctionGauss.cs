/*
 * Solves a system of linear equations given as a script list of rows, where each row holds the n
 * coefficients followed by the right-hand side, and returns the n solutions as a list. apply
 * checks the shape of the input, evaluates every element to a number and copies it into a 1-based
 * double matrix. The static gauss then eliminates in place with partial pivoting, back-substitutes
 * and returns the determinant. A zero result is reported as a singular matrix; otherwise the
 * solutions are read from the last column, where gauss leaves them.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.parser;
using de.selvovio.aurelio.core.util;
using de.selvovio.aurelio.core.script.datatypes.valuemeasurement;

namespace de.selvovio.aurelio.core.script.functions {

    /**
     * Implementation of the function gauss
     * Needed by us since the matrix-function delivered with
     * mathparser.org-mxparser (retrieved May 2014) has a bug
     */

    public class FunctionGauss : Function {

        public const int GAUSS_MAX_MATRIX_ROWS = 100;

        /// <summary>
        /// Indices are 1-based, so index 0 stays unused. The largest index touched for n = 100 is
        /// 102, which is why the size is the row limit plus three.
        /// </summary>
        public readonly static int GAUSS_MATRIX_SIZE = (GAUSS_MAX_MATRIX_ROWS + 3);

        public FunctionGauss() : base("gauss", new FunctionSignature("list", typeof(ValueCollection))) {}

        public override Value apply(IList<Value> args, Scope scope, Context context) {
            double[,] a = new double[GAUSS_MATRIX_SIZE, GAUSS_MATRIX_SIZE];
            for (int i = 0; i < GAUSS_MATRIX_SIZE; i++) {
                for (int j = 0; j < GAUSS_MATRIX_SIZE; j++) {
                    // Every cell starts at -99; only rows 1..n and columns 1..n+1 are then
                    // overwritten from the input.
                    a[i, j] = -99;
                }
            }
            int rowNum = 1;
            ValueCollection inputCollection = (ValueCollection)args[0];
            if (inputCollection.getCount() <= 1) {
                return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "gauss: Matrix must contain at least 2 rows");
            }
            if (inputCollection.getCount() > GAUSS_MAX_MATRIX_ROWS) {
                return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "gauss: Matrix must contain not more than {1} rows", new ValueNumeric(GAUSS_MAX_MATRIX_ROWS));
            }
            int anzZeilen = inputCollection.getCount();
            int anzSpalten = -1;


            foreach (ValueCollectionItem coll in inputCollection) {
                Value vRow = coll.getValue();
                if (!(vRow is ValueCollection)) {
                    return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "gauss: Parameter 1 is no Matrix");
                }
                ValueCollection zeileV = (ValueCollection)vRow;
                if (anzSpalten == -1) {
                    anzSpalten = zeileV.getCount();
                    // The first row fixes the column count, which must be the row count plus one
                    // for the right-hand side; for example, two rows need three entries each.
                    if (anzSpalten != anzZeilen + 1) {
                        return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "gauss: Wrong Matrix-Dimensions");
                    }
                } else {
                    if (anzSpalten != zeileV.getCount()) {
                        return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "gauss: Wrong No. of elements in row {1}", new ValueNumeric(rowNum));
                    }
                }
                int colNum = 1;
                foreach (ValueCollectionItem coll2 in zeileV) {
                    // Each element is evaluated in the caller's scope, so elements may be
                    // expressions rather than literal numbers.
                    Value v = coll2.getValue().evaluate(scope, context, typeof(ValueNumeric));
                    if (!(v is ValueNumeric)) {
                        return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "gauss: Matrix-element {1} cannot be evaluated to a number", v);
                    }
                    ValueNumeric vn = (ValueNumeric)v;
                    a[rowNum, colNum] = vn.getVal();
                    colNum++;
                }
                rowNum++;
            }


            // Example: [[2,1,5],[1,3,10]] eliminates to a second row of 2.5 and 7.5, giving a
            // determinant of 2 × 2.5 = 5, which is non-zero, and back substitution yields the
            // solutions [1, 3].
            if (gauss(anzZeilen, a) == 0.0) return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "gauss: Matrix is singular");

            ValueCollection retColl = new ValueList();
            for (rowNum = 1; rowNum <= anzZeilen; rowNum++) {
                retColl.add(new ValueNumeric(a[rowNum, anzSpalten]));
            }
            return retColl;
        }


        /// <summary>
        /// Works on the augmented n × (n+1) matrix a, which is indexed from 1 and overwritten. It
        /// returns the determinant, or 0 when a zero pivot is met, and on success leaves the
        /// solution of row k in a[k, n+1].
        /// </summary>
        public static double gauss(int n, double[,] a) {
            // Double gausssche Elimination für max = anzZeilen = dim1 x dim2 = anzZeilen x (anzZeilen+1)

            long anzZeilen = n;
            // Halves machep until adding 0.98·machep to 1 no longer changes 1 in double
            // arithmetic, then doubles it back to the last value that still did; eps is twice
            // that.
            double machep = 1;
            for (double tmach = machep; tmach > 0; tmach--) {
                machep = machep / 2;
                tmach = machep * 0.98 + 1;
            }
            machep *= 2;
            double eps = machep * 2;
            int i, j;
            double det = 1;
            // For each column, the row at or below i with the largest absolute entry becomes the
            // pivot row. Swapping the whole row, including the right-hand side, flips the sign of
            // the determinant.
            for (i = 1; i <= n - 1; ++i) {
                int lv = i;
                for (j = i + 1; j <= n; j++) {
                    if (Math.Abs(a[lv, i]) < Math.Abs(a[j, i])) lv = j;
                }
                if (lv != i) {
                    for (j = 1; j <= n + 1; j++) {
                        double ht = a[i, j];
                        a[i, j] = a[lv, j];
                        a[lv, j] = ht;
                    }
                    det = -det;
                }
                // After pivoting, a zero on the diagonal means the whole column below is zero, so
                // the matrix is singular.
                if (a[i, i] == 0) {
                    return (0);
                }
                // Row k loses t times the pivot row from column i+1 onward. Column i is not
                // cleared, but back substitution never reads below the diagonal.
                for (int k = i + 1; k <= n; k++) {
                    if (a[k, i] != 0) {
                        if (a[i, i] == 0) {
                            return (0);   // Division durch 0
                        }
                        double t = a[k, i] / a[i, i];
                        for (j = i + 1; j <= n + 1; j++) {
                            a[k, j] = a[k, j] - t * a[i, j];

                        }
                        if (Math.Abs(a[k, j]) < eps) a[k, j] = 0;
                    }
                }
            }
            // The determinant is the product of the triangular diagonal times the sign gathered
            // from the row swaps.
            for (i = 1; i <= n; i++) {
                det = det * a[i, i];
            }
            if (det == 0) {
                return (0);
            }
            // Back substitution runs from the last row up. Each row subtracts the solutions
            // already found to its right and divides by its own diagonal entry.
            a[n, n + 1] = a[n, n + 1] / a[n, n];
            for (int k = (int)anzZeilen - 1; k >= 1; k--) {
                double wert = a[k, n + 1];
                for (i = k + 1; i <= n; i++) {
                    wert -= (a[k, i] * a[i, n + 1]);
                }
                a[k, n + 1] = wert / a[k, k];
            }
            return det;
        }
    }

}

/*
 * A unit that is a plain scale factor and converts only to other NumericUnit values. The
 * conversion factor is the target's factor divided by this one: from factor 2 to factor 10 gives
 * 10 / 2 = 5. multiply and divide return null, inverse gives 1 / factor, and isEmpty is always
 * false.
 */
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.script.datatypes.valuemeasurement
{
    public class NumericUnit : Unit
    {
        private double factor;

        public NumericUnit(double factor)
        {
            this.factor = factor;
        }

        public Pair<Unit, ConversionFactor> divide(Unit unit)
        {
            return null;
        }

        public ConversionFactor getConversionFactorTo(Unit unit)
        {
            if (!(unit is NumericUnit))
            {
                return null;
            }
            NumericUnit numericUnit = (NumericUnit)unit;
            return new SimpleConversionFactor(numericUnit.factor / factor, 0.0);
        }

        public Unit inverse()
        {
            // A factor of 0 gives an infinite factor here, since double division does not throw.
            return new NumericUnit(1.0 / factor);
        }

        public bool isEmpty()
        {
            return false;
        }

        public Pair<Unit, ConversionFactor> multiply(Unit unit)
        {
            return null;
        }

        public override string ToString()
        {
            return NumberFormatter.formatDouble(factor);
        }

        public double getFactor()
        {
            return factor;
        }

        public double Factor
        {
            get
            {
                return this.getFactor();
            }
        }

        public bool IsEmpty
        {
            get
            {
                return this.isEmpty();
            }
        }
    }
}

/*
 * Describes a linear conversion x * factor + offset, as attached to a SimpleUnit and returned by
 * its getConversionFactorTo. inverse builds a new object, while combine and the setters change the
 * instance they are called on. SimpleUnit hands out its stored factor directly, so mutating a
 * returned factor changes that unit's later lookups. Equality and hashing use both numbers.
 */
using System;
using System.Text;

namespace de.selvovio.aurelio.core.script.datatypes.valuemeasurement
{
    public class SimpleConversionFactor : ConversionFactor
    {
        #region Properties
        private double factor;
        private double offset;
        #endregion

        #region Ctor
        public SimpleConversionFactor(double factor, double offset)
        {
            this.factor = factor;
            this.offset = offset;
        }
        #endregion

        #region Accessors
        public double getFactor() { return factor; }
        public void setFactor(double factor) { this.factor = factor; }
        public double getOffset() { return offset; }
        public void setOffset(double offset) { this.offset = offset; }
        /// <summary>
        /// For example, factor 60 and offset 0 turn 2 into 120.
        /// </summary>
        public double apply(double val) { return val * factor + offset; }
        #endregion

        #region Methods
        public SimpleConversionFactor inverse()
        {
            // Builds a new object with the reciprocal factor and negated offset, e.g. (60, 0)
            // becomes (1/60, 0).
            return new SimpleConversionFactor(1 / factor, -offset);
        }

        public SimpleConversionFactor combine(SimpleConversionFactor simpleConversionFactor)
        {
            // Changes this instance in place and returns it: factors multiply and offsets add.
            // E.g. (1/3600, 0) combined with (60, 0) becomes (1/60, 0).
            factor *= simpleConversionFactor.factor;
            offset += simpleConversionFactor.offset;
            return this;
        }
        #endregion

        #region Utility
        public override int GetHashCode()
        {
            const int prime = 31;
            int hash = 1;
            long hashTemp = factor.GetHashCode();
            hash = prime * hash + (int)(hashTemp ^ (hashTemp >> 32));
            hashTemp = offset.GetHashCode();
            hash = prime * hash + (int)(hashTemp ^ (hashTemp >> 32));
            return hash;
        }

        public override bool Equals(Object obj)
        {
            if (this == obj)
                return true;
            if (obj == null)
                return false;
            // Requires an exact runtime type match, so a subclass instance never equals a
            // SimpleConversionFactor. double.Equals also treats two NaN values as equal.
            if (this.GetType() != obj.GetType())
                return false;
            SimpleConversionFactor other = (SimpleConversionFactor)obj;
            if (!factor.Equals(other.factor))
                return false;
            if (!offset.Equals(other.offset))
                return false;
            return true;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('*');
            sb.Append(factor);
            // Produces text such as "*60" or "*1000+5", leaving out a zero offset.
            if (offset != 0)
            {
                sb.Append('+');
                sb.Append(offset);
            }
            return sb.ToString();
        }
        #endregion

        #region Accessors
        public double Factor
        {
            get { return getFactor(); }
            set { setFactor(value); }
        }

        public double Offset
        {
            get { return getOffset(); }
            set { setOffset(value); }
        }
        #endregion
    }
}

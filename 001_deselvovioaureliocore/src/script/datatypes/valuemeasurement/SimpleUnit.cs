/*
 * Models a named unit that may point to one base unit, along with the factor converting a value
 * into that base. Identity, hashing and ordering use the name alone, so two units with the same
 * name count as one whatever their base or factor. getConversionFactorTo looks only one level
 * along the base chain, and other pairs and non-SimpleUnit targets give null.
 */
using System;

namespace de.selvovio.aurelio.core.script.datatypes.valuemeasurement
{
    public class SimpleUnit : Unit, IComparable<SimpleUnit>
    {
        #region Properties
        private String name;
        private SimpleUnit baseUnit;
        private SimpleConversionFactor conversionFactor;
        #endregion

        #region Ctor
        public SimpleUnit(String name, SimpleUnit baseUnit, SimpleConversionFactor conversionFactor)
        {
            this.name = name;
            this.baseUnit = baseUnit;
            this.conversionFactor = conversionFactor;
        }
        #endregion

        #region Methods
        public de.selvovio.aurelio.core.util.Pair<Unit, ConversionFactor> divide(Unit unit)
        {
            // Noch nicht benoetigt
            return null;
        }

        public ConversionFactor getConversionFactorTo(Unit unit)
        {
            if (!(unit is SimpleUnit))
                return null;
            SimpleUnit toUnit = (SimpleUnit)unit;
            // fromUnit = this
            if (toUnit.Equals(this))
                return new SimpleConversionFactor(1, 0);
            // Returns the stored factor object itself, not a copy.
            if (baseUnit != null && baseUnit.Equals(toUnit))
                return conversionFactor;
            if (toUnit.baseUnit != null && toUnit.baseUnit.Equals(this))
                return toUnit.conversionFactor.inverse();
            // For sibling units, this undoes the target's factor and applies this one's. E.g. min
            // to h: (1/3600, 0) combined with (60, 0) gives (1/60, 0), so 30 min become 0.5 h.
            // combine runs on the fresh object from inverse(), so neither stored factor changes.
            if (toUnit.baseUnit != null && toUnit.baseUnit.Equals(baseUnit))
                return toUnit.conversionFactor.inverse().combine(conversionFactor);
            return null;
        }

        public Unit inverse()
        {
            // Noch nicht benoetigt, eventuell auch nur fuer TimeUnits sinnvoll.
            return null;
        }

        public bool isEmpty()
        {
            return false;
        }

        public de.selvovio.aurelio.core.util.Pair<Unit, ConversionFactor> multiply(Unit unit)
        {
            // Noch nicht benoetigt
            return null;
        }
        #endregion

        #region Utility
        public override int GetHashCode()
        {
            const int prime = 31;
            int result = 1;
            // Only the name takes part, matching Equals.
            result = prime * result + ((name == null) ? 0 : name.GetHashCode());
            return result;
        }

        public override bool Equals(Object obj)
        {
            if (this == obj) return true;
            if (obj == null) return false;
            if (this.GetType() != obj.GetType()) return false;
            SimpleUnit unit = (SimpleUnit)obj;
            if (name == null)
            {
                if (unit.name != null) return false;
            }
            else if (!name.Equals(unit.name)) return false;
            return true;
        }

        public override String ToString()
        {
            return name;
        }
        #endregion

        #region Accessors
        public String getName() { return name; }

        public int CompareTo(SimpleUnit o)
        {
            // string.CompareTo compares the names culture-sensitively.
            return name.CompareTo(o.name);
        }
        #endregion

        #region Accessors
        public bool IsEmpty
        {
            get { return isEmpty(); }
        }

        public string Name
        {
            get { return getName(); }
        }
        #endregion
    }
}

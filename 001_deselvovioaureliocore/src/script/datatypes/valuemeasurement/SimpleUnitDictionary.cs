/*
 * Stores units by name and fills a dictionary with a fixed set of metric and time units.
 * PredefinedUnitDictionary's constructor registers m, g and l, each with six prefixed variants
 * linked straight to it, plus sec with min and h, for 24 entries in all. Every derived unit points
 * directly to its base with zero offset, so SimpleUnit can convert between any two units of one
 * family.
 */
using System;
using System.Collections.Generic;

namespace de.selvovio.aurelio.core.script.datatypes.valuemeasurement
{
    public class SimpleUnitDictionary
    {
        #region Methods
        public void addUnit(SimpleUnit simpleUnit)
        {
            // The indexer replaces an earlier unit of the same name instead of throwing.
            units[simpleUnit.getName()] = simpleUnit;
        }
        public SimpleUnit getUnit(string name)
        {
            SimpleUnit u;

            // TryGetValue leaves u null for an unknown name, and a null name makes Dictionary
            // throw ArgumentNullException.
            units.TryGetValue(name, out u);

            return u;
        }
        #endregion
    
        #region Fields
        private IDictionary<String, SimpleUnit> units = new Dictionary<String, SimpleUnit>();
        #endregion
    }

    public class PredefinedUnitDictionary : SimpleUnitDictionary
    {
        #region Fields
        /// <summary>
        /// Each pair holds a prefix symbol and the factor from the prefixed unit to the base, e.g.
        /// "k" with 1000 makes 1 km convert to 1000 m.
        /// </summary>
        private static readonly de.selvovio.aurelio.core.util.Pair<string, double>[] prefixes = new de.selvovio.aurelio.core.util.Pair<string, double>[] { new de.selvovio.aurelio.core.util.Pair<string, double>("k", 1000), new de.selvovio.aurelio.core.util.Pair<string, double>("d", 0.1), new de.selvovio.aurelio.core.util.Pair<string, double>("c", 0.01), new de.selvovio.aurelio.core.util.Pair<string, double>("m", 0.001), new de.selvovio.aurelio.core.util.Pair<string, double>("µ", 0.000001), new de.selvovio.aurelio.core.util.Pair<string, double>("n", 0.000000001) };

        private static readonly String[] baseUnits = new String[] { "m", "g", "l" };
        #endregion

        #region Ctor
        public PredefinedUnitDictionary()
        {
            // SI-Basiseinheiten
            // Sollen Meter und Weitere Einheiten sind vordefiniert.
            foreach (string baseUnit in baseUnits)
                defineUnits(baseUnit);
            // Zeit	Sekunde (s)	
            // die um das 60-fache vergrößerte Einheit ist die Minute (min),
            // die um das 60*60=3600-fache vergrößerte die Stunde (h).
            SimpleUnit second = new SimpleUnit("sec", null, null);
            addUnit(second);
            addUnit(new SimpleUnit("min", second, new SimpleConversionFactor(60, 0)));
            addUnit(new SimpleUnit("h", second, new SimpleConversionFactor(60 * 60, 0)));
        }

        private void defineUnits(string baseName)
        {
            SimpleUnit baseUnit = new SimpleUnit(baseName, null, null);
            addUnit(baseUnit);
            // The base is added first by the line above, because this overload adds only the
            // prefixed units.
            addUnit(baseUnit, baseName);
        }

        public void addUnit(SimpleUnit baseUnit, string baseName)
        {
            foreach (de.selvovio.aurelio.core.util.Pair<string, double> prefix in prefixes)
            {
                // The name comes from baseName and the link from baseUnit; both are passed in
                // separately and not checked against each other.
                SimpleUnit unit = new SimpleUnit(prefix.getFirst() + baseName, baseUnit, 
                    new SimpleConversionFactor(prefix.getSecond(), 0));
                addUnit(unit);
            }
        }
        #endregion
    }
}

/*
 * Models a unit as a product of factors over a product of factors, such as "kg*m/s²", parsed from
 * text into two sorted lists. Parsing splits on '/' and '*', expands exponents, splits off numeric
 * prefixes such as the 1000 in "1000m", and looks up named parts in a shared static dictionary.
 * multiply and divide merge the lists and then simplify, which cancels numerator factors against
 * matching denominators and returns the accumulated conversion factor. getConversionFactorTo pairs
 * units position-free between two compound units and returns null when they are incompatible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using de.selvovio.aurelio.core.util;
namespace de.selvovio.aurelio.core.script.datatypes.valuemeasurement
{
	public class CompoundUnit:Unit
	{
		/// <summary>
		/// Numerator factors, kept sorted by unitComparator after parsing and simplifying; a
		/// repeated factor appears once per power.
		/// </summary>
		protected List<Unit> nominators;
		
		protected List<Unit> denominators;
		
		/// <summary>
		/// Shared by every CompoundUnit; replacing it through setSimpleUnitDictionary affects all
		/// later parsing, and null turns off lookup and registration.
		/// </summary>
		private static SimpleUnitDictionary simpleUnitDictionary = new PredefinedUnitDictionary();
		
		public bool IsEmpty
		{
			get
			{
				return isEmpty();
			}
			
		}

		protected static readonly UnitComparator unitComparator = new UnitComparator();
		
		public CompoundUnit(string unit)
		{
			parseFrom(unit);
		}
		
		/// <summary>
		/// Copies the lists so that derived units can be changed without altering the source unit.
		/// </summary>
		protected CompoundUnit(List<Unit> nominators, List<Unit> denominators)
		{
			this.nominators = new List<Unit>();
			foreach (Unit u in nominators)
			{
				this.nominators.Add(u);
			}
			this.denominators = new List<Unit>();
			foreach (Unit u in denominators)
			{
				this.denominators.Add(u);
			}
		}
		
		public override System.String ToString()
		{
			// An empty unit prints as "", one with no numerator prints as "1/...", and factors are
			// joined with '*'.
			if ((nominators.Count == 0) && (denominators.Count == 0))
			{
				return "";
			}
			System.Text.StringBuilder result = new System.Text.StringBuilder();
			if (nominators.Count == 0)
			{
				result.Append("1");
			}
			else
			{
				result.Append(ToString(nominators));
			}
			if (denominators.Count > 0)
			{
				result.Append("/");
				result.Append(ToString(denominators));
			}
			return result.ToString();
		}
		
		/// <summary>
		/// Returns null for a non-compound divisor. Otherwise the divisor's denominators join the
		/// numerator and its numerators join the denominator, then simplify cancels pairs and
		/// supplies the factor.
		/// </summary>
		public Pair<Unit, ConversionFactor> divide(Unit unit)
		{
			if (!(unit is CompoundUnit))
			{
				return null;
			}
			CompoundUnit newUnit = new CompoundUnit(nominators, denominators);
			CompoundUnit cu = (CompoundUnit) unit;
			foreach (Unit u in cu.denominators)
			{
				newUnit.nominators.Add(u);
			}
			foreach (Unit u in cu.nominators)
			{
				newUnit.denominators.Add(u);
			}
			ConversionFactor cf = newUnit.simplify();
			return new Pair<Unit, ConversionFactor>(newUnit, cf);
		}
		
		/// <summary>
		/// A null target gives factor 1, offset 0, and a non-compound target gives null. Numerator
		/// and denominator factors are found separately, and the denominator factor is inverted
		/// before combining. Example: "1000m" to "m" has numerators [1000, m] against [m]; the
		/// numeric part contributes 1000 and m pairs with m.
		/// </summary>
		public ConversionFactor getConversionFactorTo(Unit unit)
		{
			if (unit == null)
			{
				return new SimpleConversionFactor(1.0, 0.0);
			}
			if (!(unit is CompoundUnit))
			{
				return null;
			}
			CompoundUnit cu = (CompoundUnit) unit;
			SimpleConversionFactor unitFactor = getConversionFactorBetween(nominators, cu.nominators);
			if (unitFactor == null)
			{
				return null;
			}
			SimpleConversionFactor denomFactor = getConversionFactorBetween(denominators, cu.denominators);
			if (denomFactor == null)
			{
				return null;
			}
			return denomFactor.inverse().combine(unitFactor);
		}
		
		public Unit inverse()
		{
			// Swaps the lists through the copying constructor, so "m/s" becomes "s/m" and this
			// unit is untouched.
			return new CompoundUnit(denominators, nominators);
		}

		public bool isEmpty()
		{
			return (nominators.Count == 0) && (denominators.Count == 0);
		}
		
		public Pair<Unit, ConversionFactor> multiply(Unit unit)
		{
			if (!(unit is CompoundUnit))
			{
				return null;
			}
			CompoundUnit newUnit = new CompoundUnit(nominators, denominators);
			CompoundUnit cu = (CompoundUnit) unit;
			foreach (Unit u in cu.nominators)
			{
				newUnit.nominators.Add(u);
			}
			foreach (Unit u in cu.denominators)
			{
				newUnit.denominators.Add(u);
			}
			ConversionFactor cf = newUnit.simplify();
			return new Pair<Unit, ConversionFactor>(newUnit, cf);
		}
		
		/// <summary>
		/// Each non-numeric unit in list1 must pair with a distinct list2 unit that converts with a
		/// SimpleConversionFactor. Numeric units in list1 contribute their factor, and numeric
		/// units left over in list2 contribute the reciprocal. Any unpaired non-numeric unit makes
		/// the result null.
		/// </summary>
		private SimpleConversionFactor getConversionFactorBetween(System.Collections.Generic.IList<Unit> list1, System.Collections.Generic.IList<Unit> list2)
		{
			SimpleConversionFactor result = new SimpleConversionFactor(1.0, 0.0);
			System.Collections.Generic.IList<Unit> tmpUnits = new System.Collections.Generic.List<Unit>(list2);
			foreach (Unit u in list1)
			{
				if (u is NumericUnit)
				{
					NumericUnit nu = (NumericUnit) u;
					result.combine(new SimpleConversionFactor(nu.getFactor(), 0.0));
				}
				else
				{
					IEnumerator<Unit> itr = tmpUnits.GetEnumerator();
					ConversionFactor tmpCf = null;
					Unit tmpUnit;
					while (itr.MoveNext())
					{
						tmpUnit = itr.Current;
						tmpCf = u.getConversionFactorTo(tmpUnit);
						if ((tmpCf != null) && (tmpCf is SimpleConversionFactor))
						{
							// The matched unit is removed so it cannot pair twice; the loop breaks
							// at once, so the enumerator is not advanced after the removal.
							tmpUnits.Remove(itr.Current);
							break;
						}
						tmpCf = null;
					}
					if (tmpCf != null)
					{
						result.combine((SimpleConversionFactor) tmpCf);
					}
					else
					{
						return null;
					}
				}
			}
			foreach (Unit u in tmpUnits)
			{
				if (u is NumericUnit)
				{
					NumericUnit nu = (NumericUnit) u;
					result.combine(new SimpleConversionFactor(1 / nu.getFactor(), 0.0));
				}
				else
				{
					return null;
				}
			}
			return result;
		}
		
		private System.String ToString(System.Collections.Generic.IList<Unit> list)
		{
			StringBuilder sb = new StringBuilder();
			IEnumerator<Unit> itr = list.GetEnumerator();
			bool b = itr.MoveNext();
			while (b)
			{
				Unit u = itr.Current;
				b = itr.MoveNext();
				sb.Append(u.ToString());
				if (b)
				{
					sb.Append("*");
				}
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Segments split by '/' alternate between numerator and denominator, so "m/s/kg" puts m
		/// and kg above and s below. Parts are trimmed and lowercased before adding.
		/// </summary>
		private void  parseFrom(System.String unit)
		{
			nominators = new System.Collections.Generic.List<Unit>();
			denominators = new System.Collections.Generic.List<Unit>();
			bool b = true;
			System.String[] denomTokens = unit.Split('/');
			foreach (String denom in denomTokens)
			{
				System.String[] unitTokens = denom.Split('*');
				System.Collections.Generic.IList<Unit> tmpList1 = (System.Collections.Generic.IList<Unit>) (b ? nominators : denominators);
				System.Collections.Generic.IList<Unit> tmpList2 = (System.Collections.Generic.IList<Unit>) (!b ? nominators : denominators);
				foreach (String u in unitTokens)
				{
					addUnitPart(tmpList1, tmpList2, u.Trim().ToLower(), 1);
				}
				b = !b;
			}
			nominators.Sort(unitComparator);
			denominators.Sort(unitComparator);
		}
		
		/// <summary>
		/// repeat is the power to add: "" and "1" add nothing; a trailing ² or ³ and "^n" set it; a
		/// negative exponent moves the part to the opposite list, and an exponent of zero adds
		/// nothing.
		/// </summary>
		private void  addUnitPart(System.Collections.Generic.IList<Unit> list1, System.Collections.Generic.IList<Unit> list2, System.String unitPart, int repeat)
		{
			if (unitPart.Equals(""))
			{
				return ;
			}
			if (unitPart.Equals("1"))
			{
				return ;
			}
			if (unitPart.EndsWith("²"))
			{
				unitPart = unitPart.Substring(0, (unitPart.Length - 1) - (0));
				addUnitPart(list1, list2, unitPart, 2);
				return ;
			}
			if (unitPart.EndsWith("³"))
			{
				unitPart = unitPart.Substring(0, (unitPart.Length - 1) - (0));
				addUnitPart(list1, list2, unitPart, 3);
				return ;
			}
			if (unitPart.Contains("^"))
			{
				System.String[] unitTokens = unitPart.Split('^');
				// A malformed "^" part, or one with a non-integer exponent, is kept whole as a
				// single named unit.
				if (unitTokens.Length != 2)
				{
					list1.Add(getSimpleUnit(unitPart));
					return ;
				}
				unitPart = unitTokens[0];
				int exponent;
				try
				{
					exponent = System.Convert.ToInt32(unitTokens[1]);
				}
				catch (System.FormatException)
				{
					list1.Add(getSimpleUnit(unitPart));
					return ;
				}
				if (exponent > 0)
				{
					addUnitPart(list1, list2, unitPart, exponent);
					return ;
				}
				else if (exponent < 0)
				{
					addUnitPart(list2, list1, unitPart, - exponent);
					return ;
				}
			}
			else
			{
				// Leading digits and dots form a numeric prefix. "10" with repeat 2 becomes
				// NumericUnit(100). In "10m²" the prefix stays NumericUnit(10) while m is added
				// twice.
				int i = - 1;
				while (i + 1 < unitPart.Length)
				{
					if (char.IsDigit(unitPart[i + 1]) || (unitPart[i + 1] == '.'))
					{
						i++;
						continue;
					}
					break;
				}
				if (i >= 0)
				{
					System.String number = unitPart.Substring(0, (i - 0) + 1);
					System.String tail = unitPart.Substring(i + 1).Trim();
					if (tail.Length > 0)
					{
						list1.Add(new NumericUnit(double.Parse(number, System.Globalization.CultureInfo.InvariantCulture)));
					}
					else
					{
						double val = double.Parse(number, System.Globalization.CultureInfo.InvariantCulture);
						list1.Add(new NumericUnit(System.Math.Pow(val, repeat)));
					}
					unitPart = tail;
				}
				if (unitPart.Length > 0)
				{
					for (int j = 0; j < repeat; j++)
					{
						list1.Add(getSimpleUnit(unitPart));
					}
				}
			}
		}
		
		/// <summary>
		/// Unknown names are created as new SimpleUnits and added to the shared dictionary, so
		/// later lookups through that dictionary can find them.
		/// </summary>
		private SimpleUnit getSimpleUnit(System.String name)
		{
			SimpleUnit u = null;
			if (simpleUnitDictionary != null)
			{
				u = simpleUnitDictionary.getUnit(name);
			}
			if (u == null)
			{
				u = new SimpleUnit(name, null, null);
				if (simpleUnitDictionary != null)
				{
					simpleUnitDictionary.addUnit(u);
				}
			}
			return u;
		}
		
		/// <summary>
		/// Cancels each numerator against the first denominator it converts to by a
		/// SimpleConversionFactor and accumulates those factors. i is not advanced after a removal
		/// because the next element shifts into slot i. The lists are re-sorted afterwards.
		/// </summary>
		protected SimpleConversionFactor simplify()
		{
			SimpleConversionFactor result = new SimpleConversionFactor(1.0, 0.0);
			int i = 0;
			while (i < nominators.Count)
			{
				Unit u1 = (Unit) nominators[i];
				int j = 0;
				bool removed = false;
				while ((j < denominators.Count) && !removed)
				{
					Unit u2 = denominators[j];
					ConversionFactor cf = u1.getConversionFactorTo(u2);
					if ((cf != null) && (cf is SimpleConversionFactor))
					{
						nominators.RemoveAt(i);
						denominators.RemoveAt(j);
						removed = true;
						result.combine((SimpleConversionFactor) cf);
					}
					else
					{
						j++;
					}
				}
				if (!removed)
				{
					i++;
				}
			}
			nominators.Sort(unitComparator);
			denominators.Sort(unitComparator);
			return result;
		}
		
		public static SimpleUnitDictionary getSimpleUnitDictionary()
		{
			return simpleUnitDictionary;
		}
		
		public static void  setSimpleUnitDictionary(SimpleUnitDictionary simpleUnitDictionary)
		{
			CompoundUnit.simpleUnitDictionary = simpleUnitDictionary;
		}
		
		/// <summary>
		/// Orders every non-simple unit, such as a numeric factor, before simple units, treats
		/// non-simple units as equal to one another, and orders simple units by their own
		/// CompareTo.
		/// </summary>
		[Serializable]
		protected class UnitComparator:IComparer<Unit>
		{
			private const long serialVersionUID = 1L;
			
			public int Compare(Unit unit1, Unit unit2)
			{
				if (unit1 is SimpleUnit)
				{
					if (unit2 is SimpleUnit)
					{
						return ((SimpleUnit) unit1).CompareTo((SimpleUnit) unit2);
					}
					return 1;
				}
				else if (unit2 is SimpleUnit)
				{
					return - 1;
				}
				return 0;
			}
		}
	}
}

/*
 * Represents a number that is either exact or a one-sided bound (such as ">=5"), optionally tagged
 * with a compound unit, and implements script arithmetic and comparison on such values. Each
 * operation turns its operands into intervals through makeInterval/getInterval and converts the
 * second operand into the first operand's unit through Unit.getConversionFactorTo. It then
 * combines the intervals with Interval and folds the result back into a value and flag with
 * setInterval. Unit bookkeeping follows each operation: add and subtract keep the first operand's
 * unit, while multiply and divide build a new unit through Unit.multiply/divide.
 */
using System.Text;
using de.selvovio.aurelio.core.script.datatypes.valuemeasurement;
using de.selvovio.aurelio.core.util;
namespace de.selvovio.aurelio.core.script.datatypes
{
	public class ValueMeasurement:ValueNumeric
	{
		/// <summary>
		/// May be null or an empty unit; add and ToString treat both as having no unit.
		/// </summary>
		private Unit unit;

		/// <summary>
		/// Together with the numeric value this defines the interval: NONE means the exact value,
		/// and the other flags make the value a lower or upper bound.
		/// </summary>
		private ValueMeasurement.MeasurementFlag flag;

		public Unit getUnit()
		{
			return unit;
		}
		
		public void  setUnit(Unit unit)
		{
			this.unit = unit;
		}
		
		public ValueMeasurement(double val, ValueMeasurement.MeasurementFlag flag, Unit unit, Location location):base(val, location)
		{
			this.flag = flag;
			this.unit = unit;
		}
		
		public ValueMeasurement.MeasurementFlag getFlag()
		{
			return flag;
		}
		
		public void  setFlag(ValueMeasurement.MeasurementFlag flag)
		{
			this.flag = flag;
		}
		
		/// <summary>
		/// Only when both operands are measurements does this convert m2 into m1's unit; mixed
		/// cases go to the base implementation, with the plain number passed second.
		/// </summary>
		public override Value add(ValueNumeric v1, ValueNumeric v2)
		{
			bool isMeasure1 = v1 is ValueMeasurement;
			bool isMeasure2 = v2 is ValueMeasurement;
			if (isMeasure1 && !isMeasure2)
			{
				return base.add(v1, v2);
			}
			else if (!isMeasure1)
			{
				return base.add(v2, v1);
			}
			ValueMeasurement m1 = (ValueMeasurement) v1;
			ValueMeasurement m2 = (ValueMeasurement) v2;
			ConversionFactor cf;
			// A second operand without a unit is taken as already being in m1's unit (factor 1,
			// offset 0).
			if (m2.getUnit() != null)
			{
				cf = m2.getUnit().getConversionFactorTo(m1.getUnit());
			}
			else
			{
				cf = new SimpleConversionFactor(1.0, 0.0);
			}
			if (cf == null)
			{
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "{1} and {2} cannot be added as units are not compatible", v1, v2);
			}
			Interval int1 = m1.getInterval();
			// m1 keeps its own unit, so only m2's value is converted; its flag is reapplied after
			// conversion to rebuild its bound.
			Interval int2 = makeInterval(cf.apply(m2.getVal()), m2.getFlag());
			Interval newInt = int1.add(int2);
			// duplicate keeps m1's flag, unit and location, and setInterval then overwrites the
			// value and flag.
			ValueMeasurement res = (ValueMeasurement) m1.duplicate();
			res.setInterval(newInt);
			// If m1 carries no unit, or an empty one, the result takes m2's unit, so unitless 3
			// plus 2 kg is labelled kg.
			if ((m1.getUnit() == null) || m1.getUnit().isEmpty())
			{
				res.setUnit(m2.getUnit());
			}
			return res;
		}
		
		public override Value subtract(ValueNumeric v1, ValueNumeric v2)
		{
			bool isMeasure1 = v1 is ValueMeasurement;
			bool isMeasure2 = v2 is ValueMeasurement;
			if (isMeasure1 && !isMeasure2)
			{
				return base.subtract(v1, v2);
			}
			// From here v2 is cast to a measurement; v1 is either a measurement or a plain number.
			ValueMeasurement m1 = null;
			ValueMeasurement m2 = (ValueMeasurement) v2;
			Interval int1 = null;
			Interval int2 = null;
			if (isMeasure1)
			{
				m1 = (ValueMeasurement) v1;
				ConversionFactor cf;
				if (m2.getUnit() != null)
				{
					cf = m2.getUnit().getConversionFactorTo(m1.getUnit());
				}
				else
				{
					cf = new SimpleConversionFactor(1.0, 0.0);
				}
				if (cf == null)
				{
					return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "{1} and {2} cannot be subtracted as units are not compatible", v1, v2);
				}
				int2 = makeInterval(cf.apply(m2.getVal()), m2.getFlag());
				int1 = m1.getInterval();
			}
			else
			{
				// A plain left operand becomes the point interval [v, v], and m2 is used in its
				// own unit because there is nothing to convert it to.
				int1 = new Interval(true, v1.getVal(), v1.getVal(), true);
				int2 = m2.getInterval();
			}
			Interval newInt = int1.subtract(int2);
			ValueMeasurement res;
			if (isMeasure1)
			{
				// The result copies the measurement operand, so its location and unit come from m1
				// when present, otherwise from m2.
				res = (ValueMeasurement) m1.duplicate();
				if (isMeasure2 && (m1.getUnit() == null))
				{
					res.setUnit(m2.getUnit());
				}
			}
			else
			{
				res = (ValueMeasurement) m2.duplicate();
			}
			res.setInterval(newInt);
			return res;
		}
		
		/// <summary>
		/// Returns 0 when either side is not numeric or the units cannot be converted; otherwise
		/// Interval.compare decides the relation on the two intervals, with v2 expressed in v1's
		/// unit.
		/// </summary>
		public override int compare(Value v1, int relationType, Value v2)
		{
			if (!(v1 is ValueNumeric) || !(v2 is ValueNumeric))
			{
				return 0;
			}
			ValueMeasurement m1 = null;
			if (v1 is ValueMeasurement)
			{
				m1 = (ValueMeasurement) v1;
			}
			Interval int1 = makeInterval((ValueNumeric) v1);
			Interval int2 = null;
			if (v2 is ValueMeasurement)
			{
				ValueMeasurement m2 = (ValueMeasurement) v2;
				if (m1 != null)
				{
					ConversionFactor cf;
					if (m2.getUnit() == null)
					{
						cf = new SimpleConversionFactor(1.0, 0.0);
					}
					else
					{
						cf = m2.getUnit().getConversionFactorTo(m1.getUnit());
					}
					if (cf == null)
					{
						return 0;
					}
					// Only when both sides are measurements is v2 converted; if v1 is a plain
					// number, v2's interval is used unconverted.
					int2 = makeInterval(cf.apply(m2.getVal()), m2.getFlag());
				}
				else
				{
					int2 = m2.getInterval();
				}
			}
			else
			{
				double d = ((ValueNumeric) v2).getVal();
				int2 = new Interval(true, d, d, true);
			}
			return Interval.compare(int1, relationType, int2);
		}
		
		/// <summary>
		/// Interval division decides the value and flag, and the unit is derived separately from
		/// which operands are measurements and which units are set.
		/// </summary>
		public override Value divide(ValueNumeric v1, ValueNumeric v2)
		{
			bool isMeasure1 = v1 is ValueMeasurement;
			bool isMeasure2 = v2 is ValueMeasurement;
			Interval int1 = makeInterval(v1);
			Interval int2 = makeInterval(v2);
			Interval newInt;
			try
			{
				newInt = int1.divide(int2);
			}
			catch (System.ArithmeticException ex)
			{
				// An ArithmeticException from Interval.divide becomes a ValueInvalid carrying the
				// exception message instead of propagating.
				return new ValueInvalid(ex.Message);
			}
			// The result starts as a placeholder with no location; setInterval replaces its value
			// and flag.
			ValueMeasurement res = new ValueMeasurement(0.0, ValueMeasurement.MeasurementFlag.NONE, null, null);
			res.setInterval(newInt);
			Unit newUnit = null;
			if (isMeasure1 && !isMeasure2)
			{
				newUnit = ((ValueMeasurement) v1).getUnit();
			}
			else if ((!isMeasure1 && isMeasure2) == true)
			{
				Unit unit2 = ((ValueMeasurement) v2).getUnit();
				// A plain number divided by a measurement takes the inverse unit, so 2 / (4 s) is
				// labelled 1/s.
				newUnit = (unit2 == null) ? null : unit2.inverse();
			}
			else if (isMeasure1 && isMeasure2)
			{
				ValueMeasurement m1 = (ValueMeasurement) v1;
				ValueMeasurement m2 = (ValueMeasurement) v2;
				if (m1.getUnit() == null)
				{
					if (m2.getUnit() == null)
					{
						newUnit = null;
					}
					else
					{
						newUnit = m2.getUnit().inverse();
					}
				}
				else if (m2.getUnit() == null)
				{
					newUnit = m1.getUnit();
				}
				else
				{
					// Unit.divide returns the combined unit plus a factor from cancelling
					// convertible units; that factor rescales the single stored value after
					// setInterval has set the flag.
					Pair<Unit, ConversionFactor> p = m1.getUnit().divide(m2.getUnit());
					if (p == null)
					{
						return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Cannot mulitply units with unknown molweight");
					}
					newUnit = p.getFirst();
					ConversionFactor cf = p.getSecond();
					if (cf != null)
					{
						res.setVal(cf.apply(res.getVal()));
					}
				}
			}
			res.setUnit(newUnit);
			return res;
		}
		
		public override ValueScalar duplicate()
		{
			// Copies value, flag, location and the same Unit reference.
			return new ValueMeasurement(getVal(), getFlag(), getUnit(), getLocation());
		}
		
		/// <summary>
		/// Equal only if the base comparison succeeds, the runtime types match exactly, and flag
		/// and unit are equal, with two null units counting as equal.
		/// </summary>
		public override bool Equals(System.Object obj)
		{
			if (this == obj)
			{
				return true;
			}
			if (!base.Equals(obj))
			{
				return false;
			}
			if (GetType() != obj.GetType())
			{
				return false;
			}
			ValueMeasurement other = (ValueMeasurement) obj;
			if (!flag.Equals(other.flag))
			{
				return false;
			}
			if (unit == null)
			{
				if (other.unit != null)
				{
					return false;
				}
			}
			else if (!unit.Equals(other.unit))
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Hashes only flag and unit; objects that are equal share both, so they share this hash.
		/// </summary>
		public override int GetHashCode()
		{
			int prime = 31;
			int result = 1;
			result = prime * result + flag.GetHashCode();
			result = prime * result + ((unit == null) ? 0 : unit.GetHashCode());
			return result;
		}
		
		/// <summary>
		/// Mirrors divide: a single measurement passes on its unit, and two units are combined
		/// through Unit.multiply, whose factor rescales the value.
		/// </summary>
		public override Value multiply(ValueNumeric v1, ValueNumeric v2)
		{
			bool isMeasure1 = v1 is ValueMeasurement;
			bool isMeasure2 = v2 is ValueMeasurement;
			Interval int1 = makeInterval(v1);
			Interval int2 = makeInterval(v2);
			Interval newInt = int1.multiply(int2);
			ValueMeasurement res = new ValueMeasurement(0.0, ValueMeasurement.MeasurementFlag.NONE, null, null);
			res.setInterval(newInt);
			Unit newUnit = null;
			if (isMeasure1 && !isMeasure2)
			{
				newUnit = ((ValueMeasurement) v1).getUnit();
			}
			else if ((!isMeasure1 && isMeasure2) == true)
			{
				newUnit = ((ValueMeasurement) v2).getUnit();
			}
			else if (isMeasure1 && isMeasure2)
			{
				ValueMeasurement m1 = (ValueMeasurement) v1;
				ValueMeasurement m2 = (ValueMeasurement) v2;
				if (m1.getUnit() == null)
				{
					newUnit = m2.getUnit();
				}
				else if (m2.getUnit() == null)
				{
					newUnit = m1.getUnit();
				}
				else
				{
					Pair<Unit, ConversionFactor> p = m1.getUnit().multiply(m2.getUnit());
					if (p == null)
					{
						return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Cannot mulitply units with unknown molweight");
					}
					newUnit = p.getFirst();
					ConversionFactor cf = p.getSecond();
					if (cf != null)
					{
						res.setVal(cf.apply(res.getVal()));
					}
				}
			}
			res.setUnit(newUnit);
			return res;
		}
		
		/// <summary>
		/// NONE gives the empty string, so an exact value prints with no prefix.
		/// </summary>
		public string getFlagAsString()
		{
			if (flag == MeasurementFlag.GREATER)
			{
				return ">";
			}
			if (flag == MeasurementFlag.GREATEREQ)
			{
				return ">=";
			}
			if (flag == MeasurementFlag.LESSEQ)
			{
				return "<=";
			}
			if (flag == MeasurementFlag.LESS)
			{
				return "<";
			}
			return "";
		}
		
		/// <summary>
		/// Prints the flag, then the base numeric text, then a space and the unit when one is set
		/// and not empty.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(getFlagAsString());
			sb.Append(base.ToString());
			if (unit != null && !unit.isEmpty())
			{
				sb.Append(' ');
				sb.Append(unit.ToString());
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// A value with no unit is relabelled with targetUnit and its number unchanged;
		/// incompatible units give null. Both results drop the location.
		/// </summary>
		public ValueMeasurement convertTo(Unit targetUnit)
		{
			if (unit == null)
			{
				return new ValueMeasurement(getVal(), flag, targetUnit, null);
			}
			ConversionFactor conversionFactor = unit.getConversionFactorTo(targetUnit);
			if (conversionFactor == null)
			{
				return null;
			}
			return new ValueMeasurement(conversionFactor.apply(getVal()), flag, targetUnit, null);
		}
		
		/// <summary>
		/// Reads an optional leading bound sign and parses the rest; returns null if parsing
		/// throws.
		/// </summary>
		public static ValueMeasurement create(string val, Unit unit, Location location)
		{
			val = val.Trim();
			ValueMeasurement.MeasurementFlag flag = ValueMeasurement.MeasurementFlag.NONE;
			// The two-character prefixes are tested before "<" and ">"; otherwise "<=5" would
			// match "<" and leave "=5" to parse.
			if (val.StartsWith("<="))
			{
				flag = ValueMeasurement.MeasurementFlag.LESSEQ;
				val = val.Substring(2);
			}
			else if (val.StartsWith(">="))
			{
				flag = ValueMeasurement.MeasurementFlag.GREATEREQ;
				val = val.Substring(2);
			}
			else if (val.StartsWith(">"))
			{
				flag = ValueMeasurement.MeasurementFlag.GREATER;
				val = val.Substring(1);
			}
			else if (val.StartsWith("<"))
			{
				flag = ValueMeasurement.MeasurementFlag.LESS;
				val = val.Substring(1);
			}
			try
			{
				double d = parseValueFrom(val);
				return new ValueMeasurement(d, flag, unit, location);
			}
			catch (System.Exception)
			{
				return null;
			}
		}
		
		private static Interval makeInterval(ValueNumeric v)
		{
			if (v is ValueMeasurement)
			{
				return ((ValueMeasurement) v).getInterval();
			}
			return new Interval(true, v.getVal(), v.getVal(), true);
		}
		
		/// <summary>
		/// Maps value and flag to an interval: NONE gives [v, v], GREATEREQ [v, +inf], GREATER (v,
		/// +inf], LESSEQ [-inf, v], LESS [-inf, v).
		/// </summary>
		private static Interval makeInterval(double val, ValueMeasurement.MeasurementFlag flag)
		{
			if (flag == MeasurementFlag.NONE)
			{
				return new Interval(true, val, val, true);
			}
			else if (flag == MeasurementFlag.GREATEREQ)
			{
				return new Interval(true, val, System.Double.PositiveInfinity, true);
			}
			else if (flag == MeasurementFlag.GREATER)
			{
				return new Interval(false, val, System.Double.PositiveInfinity, true);
			}
			else if (flag == MeasurementFlag.LESSEQ)
			{
				return new Interval(true, System.Double.NegativeInfinity, val, true);
			}
			else if (flag == MeasurementFlag.LESS)
			{
				return new Interval(true, System.Double.NegativeInfinity, val, false);
			}
			else
			{
				// This branch covers any flag not tested above and gives the unbounded interval.
				return new Interval(true, System.Double.NegativeInfinity, System.Double.PositiveInfinity, true);
			}
		}
		
		/// <summary>
		/// A value plus flag can describe only a point or a one-sided bound, so the interval is
		/// reduced to one of those shapes.
		/// </summary>
		public void setInterval(Interval interval)
		{
			if (System.Double.IsNaN(interval.getLow()) || System.Double.IsNaN(interval.getHigh()))
			{
				// A NaN bound is stored as "< -inf".
				flag = ValueMeasurement.MeasurementFlag.LESS;
				setVal(System.Double.NegativeInfinity);
			}
			else if (interval.getLow() == System.Double.NegativeInfinity)
			{
				// A lower end of -inf becomes an upper bound on the high end; if both ends are
				// infinite this gives "<= +inf".
				flag = (interval.isHighIncluded() || interval.getHigh() == System.Double.PositiveInfinity) ? ValueMeasurement.MeasurementFlag.LESSEQ : ValueMeasurement.MeasurementFlag.LESS;
				setVal(interval.getHigh());
			}
			else if (interval.getHigh() == System.Double.PositiveInfinity)
			{
				flag = interval.isLowIncluded() ? ValueMeasurement.MeasurementFlag.GREATEREQ : ValueMeasurement.MeasurementFlag.GREATER;
				setVal(interval.getLow());
			}
			else if (System.Math.Abs(interval.getHigh() - interval.getLow()) <= 0.000000001)
			{
				flag = ValueMeasurement.MeasurementFlag.NONE;
				setVal(interval.getLow());
			}
			else if (interval.getHigh() == System.Double.NegativeInfinity)
			{
				flag = interval.isLowIncluded() ? ValueMeasurement.MeasurementFlag.GREATEREQ : ValueMeasurement.MeasurementFlag.GREATER;
				setVal(interval.getLow());
			}
			else if (interval.getLow() == System.Double.PositiveInfinity)
			{
				flag = (interval.isHighIncluded()) ? ValueMeasurement.MeasurementFlag.LESSEQ : ValueMeasurement.MeasurementFlag.LESS;
				setVal(interval.getHigh());
			}
			else
			{
				flag = interval.isLowIncluded() ? ValueMeasurement.MeasurementFlag.GREATEREQ : ValueMeasurement.MeasurementFlag.GREATER;
				setVal(interval.getLow());
			}
		}
		
		public Interval getInterval()
		{
			return makeInterval(getVal(), getFlag());
		}
		
		/// <summary>
		/// Script read access: "flag" returns the textual flag, "unit" returns the unit text or
		/// ValueInvalid when no unit is set, and any other name gives ValueInvalid.
		/// </summary>
		public override Value getValue(string name, Context context)
		{
			if (name.Equals("flag"))
			{
				return new ValueString(getFlagAsString());
			}
			else if (name.Equals("unit"))
			{
				if (unit == null)
				{
					return new ValueInvalid("value has no unit");
				}
				return new ValueString(unit.ToString());
			}
			return new ValueInvalid("unknown field '" + name + "'");
		}
		
		/// <summary>
		/// Script write access: only "flag" can be assigned, from the strings "&lt;", "&gt;",
		/// "&lt;=", "&gt;=", "=" or "". On success the assigned value is returned; any other input
		/// gives ValueInvalid and leaves the flag unchanged.
		/// </summary>
		public override Value setValue(string name, Value val, Context context)
		{
			if (name.Equals("flag"))
			{
				if (!(val is ValueString))
				{
					return new ValueInvalid("Wrong type in assignment to 'flag'");
				}
				string s = ((ValueString) val).getVal();
				if (s.Equals("<"))
				{
					flag = ValueMeasurement.MeasurementFlag.LESS;
				}
				else if (s.Equals(">"))
				{
					flag = ValueMeasurement.MeasurementFlag.GREATER;
				}
				else if (s.Equals("<="))
				{
					flag = ValueMeasurement.MeasurementFlag.LESSEQ;
				}
				else if (s.Equals(">="))
				{
					flag = ValueMeasurement.MeasurementFlag.GREATEREQ;
				}
				else if (s.Equals("=") || s.Equals(""))
				{
					flag = ValueMeasurement.MeasurementFlag.NONE;
				}
				else
				{
					return new ValueInvalid("Invalid flag '" + val + "'");
				}
			}
			else if (name.Equals("unit"))
			{
				return new ValueInvalid("Assigning to 'unit' is not allowed");
			}
			else
			{
				return new ValueInvalid("unknown field '" + name + "'");
			}
			return val;
		}
		
		/// <summary>
		/// NONE marks an exact value, and the other four mark it as a strict or inclusive bound.
		/// </summary>
		public enum MeasurementFlag
		{
			NONE,
			LESS,
			LESSEQ,
			GREATER,
			GREATEREQ
		}
		
		/// <summary>
		/// Property wrappers delegate to the get/set methods, so Interval reads and writes through
		/// makeInterval and setInterval.
		/// </summary>
		public ValueMeasurement.MeasurementFlag Flag
		{
			get
			{
				return getFlag();
			}
			set
			{
				setFlag(value);
			}
		}
		
		public string FlagAsString
		{
			get
			{
				return getFlagAsString();
			}
		}
		
		public Interval Interval
		{
			get
			{
				return getInterval();
			}
			set
			{
				setInterval(value);
			}
		}
		
		public Unit Unit
		{
			get
			{
				return getUnit();
			}
			set
			{
				setUnit(value);
			}
		}
	}
}

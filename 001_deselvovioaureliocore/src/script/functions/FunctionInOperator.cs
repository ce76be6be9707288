/*
 * Implements the in-operator, which attaches or converts a unit. The unit string is turned into a
 * Unit by the injected factory. A measurement is converted, a plain number gets the unit attached
 * as is, and a string is parsed as a number in that unit. Any other left side, or a failed
 * conversion or parse, yields an invalid value.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.datatypes.valuemeasurement;
using de.selvovio.aurelio.core.script.parser;

namespace de.selvovio.aurelio.core.script.functions {


    public class FunctionInOperator : Function {

        /// <summary>
        /// Turns the right-hand unit string into a Unit object for each call.
        /// </summary>
        private UnitFactory unitFactory;

        public FunctionInOperator(UnitFactory unitFactory) : base("in ", new FunctionSignature("value", typeof(ValueScalar), "unit", typeof(ValueString))) {
            this.unitFactory = unitFactory;
        }

        public override Value apply(IList<Value> args, Scope scope, Context context) {
            Value val = args[0];
            ValueString unit = (ValueString)args[1];

            Unit unitToConvert = unitFactory.newInstance(unit.getVal());
            if (val is ValueMeasurement) {
                ValueMeasurement msr = (ValueMeasurement)val;
                // convertTo signals incompatible units with null, which becomes an invalid value
                // naming both units.
                ValueMeasurement converted = msr.convertTo(unitToConvert);
                if (converted != null) {
                    return converted;
                }
                return new ValueInvalid(null, 0, "cannot convert from {1} to {2}", msr, unitToConvert);
            }
            if (val is ValueNumeric) {
                ValueNumeric nmbr = (ValueNumeric)val;
                // No conversion happens here: a plain number 5 becomes the measurement 5 in the
                // target unit, keeps the number's location and carries no flags.
                return new ValueMeasurement(nmbr.getVal(), ValueMeasurement.MeasurementFlag.NONE, unitToConvert, nmbr.getLocation());
            }
            if (val is ValueString) {
                // Surrounding whitespace is trimmed before parsing. A string that
                // ValueMeasurement.create cannot read gives null and therefore an error.
                String numberStr = ((ValueString)val).getVal().Trim();
                ValueMeasurement m = ValueMeasurement.create(numberStr, unitToConvert, val.getLocation());
                if (m == null) {
                    return new ValueInvalid(location, ValueInvalid.SEV_ERROR, "Cannot convert {1} into a measurement", val);
                }
                return m;
            }

            return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Cannot use this type as left side of in-operator");
        }

        public override string ToString(IList<Value> args) {
            Value val = args[0];
            Value unit = args[1];
            return val.ToString() + " in " + unit.ToString();
        }

    }

}

/*
 * Converts a double value; returned by Unit.getConversionFactorTo.
 */
namespace de.selvovio.aurelio.core.script.datatypes.valuemeasurement{
    public interface ConversionFactor{
        double apply(double val);
    }
}

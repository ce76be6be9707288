/*
 * Creates a Unit from its name.
 */
namespace de.selvovio.aurelio.core.script.datatypes.valuemeasurement{
    public interface UnitFactory{
        Unit newInstance(string name);
    }
}

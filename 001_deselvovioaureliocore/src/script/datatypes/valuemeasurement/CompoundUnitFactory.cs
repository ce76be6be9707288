/*
 * Builds CompoundUnit instances from unit names; a null name gives the empty unit.
 */
namespace de.selvovio.aurelio.core.script.datatypes.valuemeasurement
{
	public class CompoundUnitFactory:UnitFactory
	{
		public Unit newInstance(string name)
		{
			if (name == null)
			{
				return new CompoundUnit("");
			}
			return new CompoundUnit(name);
		}
	}
}

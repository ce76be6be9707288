/*
 * Abstract Value subclass that adds nothing of its own; both constructors only forward to Value's
 * constructors.
 */
using de.selvovio.aurelio.core.connectivity.lowlevel;

namespace de.selvovio.aurelio.core.script.datatypes {
	public abstract class ValueScalar : Value {

		public ValueScalar(Location location)
			: base(location) {
		}

		public ValueScalar() : base() {
		}
	}
}

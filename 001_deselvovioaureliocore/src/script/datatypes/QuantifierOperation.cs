/*
 * Quantifier kinds ANY and ALL, with UNDEFINED when none is given.
 */
namespace de.selvovio.aurelio.core.script.datatypes{
	public enum QuantifierOperation{		
		UNDEFINED, ANY, ALL
    }
}

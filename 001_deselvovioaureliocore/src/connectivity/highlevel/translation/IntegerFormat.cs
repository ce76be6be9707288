/*
 * Number notations a TranslationInteger uses for its intern and extern sides.
 */
using de.selvovio.aurelio.core.script;

namespace de.selvovio.aurelio.core.connectivity.highlevel.translation{
    public enum IntegerFormat{
        DECIMAL, BINARY, BINARY_REVERSED, HEX_UPPERCASE, HEX_LOWERCASE
    }
}

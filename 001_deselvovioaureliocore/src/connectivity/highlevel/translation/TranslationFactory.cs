/*
 * Creates a Translation for a given translation type string.
 */
namespace de.selvovio.aurelio.core.connectivity.highlevel.translation{
    public interface TranslationFactory{
        Translation createTranslation(string translationType);
    }
}

/*
 * The two contexts a Translation can report through getTranslationContext: DEFAULT and CHILDREN.
 */
using de.selvovio.aurelio.core.script;

namespace de.selvovio.aurelio.core.connectivity.highlevel{
    public enum TranslationContext{        
        DEFAULT, CHILDREN
    }
}

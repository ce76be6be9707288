using System.Text;
using de.selvovio.aurelio.core.script;

namespace de.selvovio.aurelio.core.connectivity.highlevel{
    /// <summary>
    /// Converts one field between the internal and device forms inside the given StringBuilder.
    /// </summary>
    public interface Translation{
        TranslationContext getTranslationContext();
        
        /// <summary>
        /// returns the length in bytes, 0 if doesn't affect the size of a record, -1 if variable length or if the record length cannot be determined this way.
        /// </summary>
        /// <param name="s">the user defined data</param>
        /// <param name="scope">the scope to be used</param>
        /// <returns>a number >= 0 if the length can be determined</returns>
        int translateInternToExtern(StringBuilder s, Scope scope);

        /// <summary>
        /// returns the length in bytes, 0 if doesn't affect the size of a record, -1 if variable length or if the record length cannot be determined this way.
        /// </summary>
        /// <param name="s">the static device data</param>
        /// <param name="scope">the scope to be used</param>
        /// <returns> a number >= 0 if the length can be determined</returns> 
        int translateExternToIntern(StringBuilder s, Scope scope);
    }
}

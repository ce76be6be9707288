/*
 * Reads and writes the metadata state only on objects implementing MetaData; for any other object
 * setMetaDataState does nothing and getMetaDataState reports MetaDataState.Undefined.
 */
using de.selvovio.aurelio.core.workflow;

namespace de.selvovio.aurelio.core.mapping
{
    public class DefaultMetaDataPolicy : MetaDataPolicy
    {
        public void setMetaDataState(object obj, MetaDataState metaDataState)
        {
            if (obj is MetaData)
            {
                ((MetaData)obj).setMetaDataState(metaDataState);
            }
        }

        public MetaDataState getMetaDataState(object obj)
        {
            if (obj is MetaData)
            {
                return ((MetaData)obj).getMetaDataState();
            }
            return MetaDataState.Undefined;
        }
    }
}

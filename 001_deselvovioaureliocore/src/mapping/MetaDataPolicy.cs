/*
 * Sets and reads the MetaDataState of any object from outside it.
 */
namespace de.selvovio.aurelio.core.mapping{
    public interface MetaDataPolicy{

        void setMetaDataState(object obj, MetaDataState metaDataState);
        MetaDataState getMetaDataState(object obj);
    }
}

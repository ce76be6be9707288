/*
 * Picks the MappingFilter for a sender id, record name and object.
 */
namespace de.selvovio.aurelio.core.mapping{
    public interface MappingFilterFactory{
        MappingFilter getFilterFor(string senderID, string recordName, object _object_);
    }
}

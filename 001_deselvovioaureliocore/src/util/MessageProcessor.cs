/*
 * Consumes a single Message; MessageProcessorFactory creates one per connection.
 */
namespace de.selvovio.aurelio.core.util{
    public interface MessageProcessor{

        void processMessage(Message message);
    }
}

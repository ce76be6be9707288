/*
 * Accepts an EventNotification to be published through fireEventNotification.
 */
namespace de.selvovio.aurelio.core.management.events{
    public interface EventNotificationService {

        void fireEventNotification(EventNotification eventNotification);
    }
}

/*
 * A named service with configure, start and stop steps and a command entry point taking variable
 * arguments.
 */
namespace de.selvovio.aurelio.core{
    public interface Service{

        string getName();
        void configure(ServiceContainer instance);
        void start();
        void stop();
        object processCommand(string command, params object[] parameter);
    }
}

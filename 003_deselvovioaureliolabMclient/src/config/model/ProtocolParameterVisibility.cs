/*
 * Visibility read from a parameter's visibility attribute, with UNDEFINED as fallback.
 */
namespace de.selvovio.aurelio.labM.client.config.model
{
    public enum ProtocolParameterVisibility
    {
        PUBLIC = 0, PRIVATE = 1, UNDEFINED = 2
    }
}

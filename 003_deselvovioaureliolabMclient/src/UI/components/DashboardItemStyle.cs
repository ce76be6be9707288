/*
 * Severity styles for a dashboard item, from normal through error states.
 */
namespace de.selvovio.aurelio.labM.client.UI.components
{
    public enum DashboardItemStyle
    {
        NORMAL = 0, NO_ERRORS = 1, ERRORS = 2, INACTIVE_ERRORS = 3
    }
}

/*
 * License kinds with fixed integer values 0, 1 and 2.
 */
namespace de.selvovio.aurelio.core.license{

    public enum LicenseKind {
        UNDEFINED = 0, MACHINE_LICENSE = 1, TEMPORARY_LICENSE = 2
    }
}

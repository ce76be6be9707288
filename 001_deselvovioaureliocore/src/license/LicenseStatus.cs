/*
 * Flags enum of distinct bits, so statuses combine, e.g. SN_INVALID | WRONG_PREFIX = 5.
 */
namespace de.selvovio.aurelio.core.license{
	[System.Flags]
	public enum LicenseStatus{
		UNCHECKED       = 0,
		SN_INVALID  	= 0x1,
		LMN_INVALID     = 0x2,
		WRONG_PREFIX 	= 0x4,
        VALID			= 0x8
	}
}

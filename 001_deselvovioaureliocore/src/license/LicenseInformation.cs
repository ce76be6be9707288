namespace de.selvovio.aurelio.core.license
{
	/// <summary>
	/// Wrapper for license informtion.
	/// </summary>
	public class LicenseInformation
	{
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="serialNumber">Serial number/license key.</param>
        /// <param name="localMachineNumber">Local Machine Number specific for this license.</param>
        /// <param name="publicLocalMachineNumber">The Public local machine number of the machine.</param>
        /// <param name="licenseKind">The license kind for this machine.</param>
        /// <param name="licenseStatus">The license status for this machine.</param>
		internal LicenseInformation(string serialNumber, string localMachineNumber,
             string publicLocalMachineNumber, LicenseKind licenseKind, LicenseStatus licenseStatus)
		{
            // Values are stored as given, without checks; LicenseManager passes an empty string
            // for a number that failed its check, so callers never see an invalid serial or
            // machine number here.
            SerialNumber = serialNumber;
            LocalMachineNumber = localMachineNumber;
            PublicLocalMachineNumber = publicLocalMachineNumber;
            LicenseKind = licenseKind;
            // Status is a flags value, so several results can be set at once, for example
            // SN_INVALID together with LMN_INVALID.
            LicenseStatus = licenseStatus;
		}
        /// <summary>
        /// Returns the license Kind.
        /// </summary>
        public LicenseKind LicenseKind { get; private set; }
        ///<summary>
        /// Returns the License status.
        ///</summary>
	    public LicenseStatus LicenseStatus { get; private set; }
	    /// <summary>
		/// Serial number of license key.
		/// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// The publicly displayable (public) local machine number.
        /// </summary>
        public string PublicLocalMachineNumber { get; private set; }
        /// <summary>
        /// Local machine number.
        /// </summary>
        public string LocalMachineNumber { get; private set; }
	}
}

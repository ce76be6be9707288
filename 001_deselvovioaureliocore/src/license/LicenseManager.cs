using System;
using System.IO;
using System.Xml.Serialization;

namespace de.selvovio.aurelio.core.license
{
	/// <summary>
	/// Writes license information to XML file and reads from it.
	/// </summary>
	public static class LicenseManager
	{
        /// <summary>
        /// Returns the license information. If an error occurs the default information with UNDEFINED license Kind and UNCHECKED status will be returned.
        /// </summary>
        /// <param name="expectedLicensePrefix">The prefix which is expected in the license.</param>
        /// <returns>A License Information object with the license status.</returns>
	    public static LicenseInformation GetLicenseInformation(string expectedLicensePrefix)
		{
            // The public machine number is read before the try block, so it is reported even when
            // the license file is missing or unreadable.
            var ser = new XmlSerializer(typeof(LicenseInformationInternal));
            var publicLocalNo = LicenseChecker.GetPublicLocalMachineNo();

            try
			{
                // The path is relative, so it is resolved against the current working directory
                // rather than the application folder.
                Stream fs = new FileStream(LicenseInformationInternal.LICENSE_PATH, FileMode.Open);
                var l = (LicenseInformationInternal)ser.Deserialize(fs);
				// If Deserialize throws, this Close is skipped and the stream is left for the
				// finalizer to release.
				fs.Close();

			    var serialNo = l.SN;
			    var localNo = l.Lmn;

			    LicenseKind autoLicenseKind;
			    LicenseStatus autoLicenseStatus;
			    LicenseChecker.CheckLicense(expectedLicensePrefix, serialNo, localNo, 
			        out autoLicenseKind, out autoLicenseStatus);
                // Status is tested as a bit flag; an invalid serial number is blanked while the
                // license kind and status are still returned unchanged.
                if ((autoLicenseStatus & LicenseStatus.SN_INVALID) == LicenseStatus.SN_INVALID)
                {
                    serialNo = "";
                }
                if ((autoLicenseStatus & LicenseStatus.LMN_INVALID) == LicenseStatus.LMN_INVALID)
                {
                    localNo = "";
                }
		        return new LicenseInformation(serialNo, localNo, publicLocalNo, autoLicenseKind, autoLicenseStatus);
			}
			catch(Exception) // file may not exist
			{
				// Every failure ends up here, including a missing file, malformed XML and
				// exceptions from CheckLicense, and none of them are distinguished.
				return new LicenseInformation("", "", publicLocalNo, 
				    LicenseKind.UNDEFINED, LicenseStatus.UNCHECKED);
			}
		}

        /// <summary>
        /// Sets the license information. This should be checked to be valid, this method simply
        /// writes the input to the license file.
        /// </summary>
        /// <param name="serialNumber">The serial/license number.</param>
        /// <param name="localMachineNumber">The local/client machine number.</param>
		public static void SetLicenseInformation(string serialNumber, string localMachineNumber)
		{
            var l = new LicenseInformationInternal()
		                {
		                    SN = serialNumber,
		                    Lmn = localMachineNumber
		                };
			var type = l.GetType();
			var ser = new XmlSerializer(type);
            // FileMode.Create truncates an existing file, so a failed Serialize leaves an empty or
            // partial license file behind.
            Stream fs = new FileStream(LicenseInformationInternal.LICENSE_PATH, FileMode.Create,
                                       FileAccess.Write, FileShare.None);
			ser.Serialize(fs, l);
			fs.Close();
		}
	}
}

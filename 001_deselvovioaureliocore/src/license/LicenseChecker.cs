/*
 * Derives machine numbers from the mainboard's product and serial number plus the computer name,
 * and validates license serial numbers against them. A serial starting with X is a temporary
 * license; any other non-empty serial is a machine license. Each check ORs failure flags into a
 * LicenseStatus that starts as UNCHECKED, and the status is set to VALID only if it is still zero
 * at the end. The public machine number is the bitwise inverse of the raw one, so
 * LicenseGetLMNfromPLMN can undo the inversion and encode the result the same way
 * GetLocalMachineNo does.
 */
namespace de.selvovio.aurelio.core.license
{
	using System;
	using System.Text;
	using System.Management;

	/// <summary> This class provides all methods to start a license check. All methods must be static.
	/// </summary>
	static class LicenseChecker
	{
        internal static string GetPublicLocalMachineNo()
		{
		    return GetMachineNo(true);
		}
	    
		/// <summary>  Analyses the workstation and returns a machine-number.
		/// </summary>
		/// <returns> machine-number
		/// </returns>
		private static string GetLocalMachineNo()
		{
		    string sLMN = GetMachineNo(false);
            return LicenseEncrypt(sLMN);
		}

	    /// <summary>
	    /// Queries WMI Win32_BaseBoard and keeps the first non-empty Product and SerialNumber found
	    /// across the board objects, stopping once both are known. Each string's hash code is cut
	    /// to 16 bits by a char cast and printed as four hex digits. For example, halves 0x1A2B and
	    /// 0x00FF give "1A2B00FF"; with invert set, every bit is flipped first, giving "E5D4FF00".
	    /// </summary>
	    internal static string GetMachineNo(bool invert)
	    {
            string serialNumber = string.Empty;
            string product = string.Empty;

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
            foreach (ManagementObject queryObj in searcher.Get())
            {
                foreach (PropertyData propertyData in queryObj.Properties)
                {
                    if (propertyData.Name == "Product" && string.IsNullOrEmpty(product))
                    {
                        product = propertyData.Value.ToString();
                    }
                    if (propertyData.Name == "SerialNumber" && string.IsNullOrEmpty(serialNumber))
                    {
                        serialNumber = propertyData.Value.ToString();
                    }

                    if (!string.IsNullOrEmpty(product) && !string.IsNullOrEmpty(serialNumber))
                    {
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(product) && !string.IsNullOrEmpty(serialNumber))
                {
                    break;
                }
            }
            
			
			string sSerialNumber = serialNumber;
			string sMachineNo = Environment.MachineName + product;
			// This applies only when both the computer name and the product are empty.
			if(string.IsNullOrEmpty(sMachineNo))
				sMachineNo = "unknown";
            char highBytes = (char)sSerialNumber.GetHashCode();
            char hashCode = (char)sMachineNo.GetHashCode();
            if (invert)
            {
                highBytes = (char)~highBytes;
                hashCode = (char)~hashCode;
            }
			string  LMN = formatAs4DigitHexNumber(highBytes) + formatAs4DigitHexNumber(hashCode);
			return LMN;
	    }

	    private static string formatAs4DigitHexNumber(char i)
	    {
	        return formatAsNDigitHexNumber(i, 4);
	    }

	    private static string formatAs2DigitHexNumber(char i)
	    {
            return formatAsNDigitHexNumber(i, 2);
	    }

	    private static string formatAsNDigitHexNumber(int i, int format)
	    {
	        // Format 4 builds "{0:X4}", so 0x2B prints as "002B"; the letters are uppercase.
	        string formatString = "{0:X"+format+"}";
	        string toString = String.Format(formatString, i);
	        return toString;
	    }

	    /// <summary> Checks license with the given license-data.
		/// </summary>
		/// <param name="expextedLicensePrefix">Expected product code</param>
		/// <param name="sSN">Serial-number</param>
		/// <param name="lmn">Machine-number</param>
		/// <param name="licenseKind">The license kind (returned value)</param>
		/// <param name="licenseStatus">The status of the license data (returned values)</param>
		internal static void CheckLicense(string expextedLicensePrefix, string sSN, System.String lmn, out LicenseKind licenseKind, out LicenseStatus licenseStatus)
		{
			LicenseCheckSerial(expextedLicensePrefix, sSN, lmn, out licenseKind, out licenseStatus);
		}

	    internal static bool IsTemporaryLicense(string serialNo)
	    {
	        // Only the first character matters, and the match is case-sensitive.
	        return serialNo != null && serialNo.StartsWith("X");
	    }

	    /// <summary> Checks license with the license-key.
	    /// </summary>
	    /// <param name="expextedLicensePrefix">Expected product code</param>
	    /// <param name="sSN">Serial-number</param>
	    /// <param name="lmn">Machine-number</param>
	    /// <param name="licenseKind">The license kind (returned value)</param>
	    /// <param name="licenseStatus">The status of the license data (returned values)</param>
		internal static void LicenseCheckSerial(string expextedLicensePrefix, System.String sSN, System.String lmn, out LicenseKind licenseKind, out LicenseStatus licenseStatus)
		{
			// is the serial-number a temporary license or a machine license?
			licenseKind = GetLicenseKind(sSN);
		    licenseStatus = LicenseStatus.UNCHECKED;

			// The first eight characters are encoded, and the serial must equal those eight
			// followed by their encoding. A valid serial is therefore sixteen characters long. A
			// serial shorter than eight characters throws here.
			string sSN_part1 = JavaSubstring(sSN, 0, 8);
			string sSN_part2_test = LicenseEncrypt(sSN_part1);
			// first eight characters must be correct
			if (!sSN.Equals(sSN_part1 + sSN_part2_test))
			{
                licenseStatus = licenseStatus | LicenseStatus.SN_INVALID;
			}


			// validate a temporary license?
			if (licenseKind == LicenseKind.TEMPORARY_LICENSE)
			{
				if (!TemporaryLicenseIsValid(sSN))
				{
                    licenseStatus = licenseStatus | LicenseStatus.SN_INVALID;
				}
			}
			else
			{
				// validate a machine license:
				// check License Prefix
				if (!String.IsNullOrEmpty(expextedLicensePrefix) && !sSN.ToUpper().StartsWith(expextedLicensePrefix.ToUpper()))
				{
                    licenseStatus = licenseStatus | LicenseStatus.WRONG_PREFIX;
				}

				// lmn must equal the encoded local machine number exactly.
				string localMachineNo = GetLocalMachineNo();
				if (!lmn.Equals(localMachineNo))
				{
                    licenseStatus = licenseStatus | LicenseStatus.LMN_INVALID;
				}
			}
            if (licenseStatus == 0)
                licenseStatus = LicenseStatus.VALID;
		}

        private static LicenseKind GetLicenseKind(string sSN)
        {
            if (string.IsNullOrEmpty(sSN))
            {
                return LicenseKind.UNDEFINED;
            }
            if (IsTemporaryLicense(sSN))
            {
                return LicenseKind.TEMPORARY_LICENSE;
            }
            return LicenseKind.MACHINE_LICENSE;
        }

		public static string LicenseGetLMNfromPLMN(string sPLMN)
		{
            // Reads the public number as two 16-bit hex halves. "E5D4FF00" gives 0xE5D4 and
            // 0xFF00, which invert back to 0x1A2B and 0x00FF and are formatted as "1A2B00FF"
            // before encoding. The input needs at least eight hex characters.
            char high = (char)System.Convert.ToInt16(JavaSubstring(sPLMN, 0, 4), 16);
            char low = (char)System.Convert.ToInt16(JavaSubstring(sPLMN, 4, 8), 16);
			
			// calc hash
            high = (char)~high;
            low = (char)~low;
            string from = formatAs4DigitHexNumber(high) + formatAs4DigitHexNumber(low);
            string lmn = LicenseEncrypt(from);

			return lmn;
		}

		private static bool TemporaryLicenseIsValid(string sSN)
		{
			// Layout read here: characters 1-2 are the day in decimal, character 3 minus 63 is the
			// month ('A' gives 2), characters 4-6 are added to 1900 for the year, and character 7
			// minus 64 is the number of valid days ('C' gives 3).
			int day = Int32.Parse(JavaSubstring(sSN, 1, 3)); // day
			int month = sSN[3] - 63; // month
			int year = 1900 + Int32.Parse(JavaSubstring(sSN, 4, 7)); // year
			int validDays = sSN[7] - 64;

			DateTime startDate = new DateTime(year, month, day);


			DateTime today = DateTime.Now;


			int diffDays = 0;
			// Steps the current time forward a day at a time until it is past the start date, so
			// diffDays is how many days ahead the start date lies, rounded up. A start 2.5 days
			// ahead gives 3. A start date already passed leaves 0, which fails. The check passes
			// for 1 up to validDays + 1.
			while (today.CompareTo(startDate) <= 0)
			{
				today = today.Add(new TimeSpan(1, 0, 0, 0));
				diffDays++;
			}
			if (diffDays > 0 && diffDays <= (validDays + 1))
			{
				return true;
			}
			return false;
		}

		/// <summary> debugging purpose only</summary>
		internal static string CalcDiff(string sSN, System.String localMachineNo)
		{
			// Null or shorter-than-eight input yields sixteen zeros. Otherwise the first eight
			// characters of both strings are XORed pairwise, each pair giving two hex digits; 'A'
			// (0x41) with 'C' (0x43) gives "02".
			if (sSN == null || localMachineNo == null || sSN.Length < 8 || localMachineNo.Length < 8)
			{
			    return "0000000000000000";
			}

			
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < 8; i++)
			{
				sb.Append(formatAs2DigitHexNumber((char) (sSN[i] ^ localMachineNo[i])));
			}

			return sb.ToString();
		}

		/// <summary>
		/// For each of the eight output characters, the first eight bytes of the input (from
		/// Encoding.Default) are multiplied by that row's coefficients and summed modulo 25. The
		/// letter 'A' plus that sum is appended. The input must encode to at least eight bytes.
		/// </summary>
		private static string LicenseEncrypt(string from)
		{
			int i = 0, j = 0, k = 0;
			// key values to be supplied
			int[][] c1 = new int[][]
                         {
                             new int[]{0, 0, 0, 0, 0, 0, 0, 0}, 
                             new int[]{0, 0, 0, 0, 0, 0, 0, 0}, 
                             new int[]{0, 0, 0, 0, 0, 0, 0, 0}, 
                             new int[]{0, 0, 0, 0, 0, 0, 0, 0}, 
                             new int[]{0, 0, 0, 0, 0, 0, 0, 0},
                             new int[]{0, 0, 0, 0, 0, 0, 0, 0}, 
                             new int[8], new int[8]
                         };

			StringBuilder to = new StringBuilder();
            byte[] ib = System.Text.Encoding.Default.GetBytes(from);
			for (i = 0; i < 8; i++)
			{
				k = 0;
				for (j = 0; j < 8; j++)
				{
                    k = (k + (ib[j] * c1[i][j])) % 25;
				}
				to.Append((char)('A' + k));
			}

			return to.ToString();
		}

		private static string JavaSubstring(string str, int start, int end)
		{
		    // Takes a Java-style end index, so (s, 4, 8) returns the four characters starting at
		    // index 4.
		    return str.Substring(start, end - start);
		}
	}
}

/*
 * Reports this assembly's version and checks whether an actual version meets a required one via
 * StringUtil.compareNatural.
 */
using System;


namespace de.selvovio.aurelio.core.util {
	public class VersionUtil {

		private static String versionNo;

		public static String getVersion() {
			return typeof(VersionUtil).Assembly.GetName().Version.ToString();
		}


		public static Boolean hasRequiredVersion(String requiredVersion, String actualVersion) {
			// A null requirement always passes; otherwise the actual version must compare equal to
			// or above the required one.
			return requiredVersion == null || StringUtil.compareNatural(actualVersion, requiredVersion) >= 0;
		}
	}
}

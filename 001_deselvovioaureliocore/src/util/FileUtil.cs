/*
 * File-system helpers used by script functions: joining paths, finding files by wildcard, creating
 * directories and files, renaming, deleting, copying, and splitting names at the last dot.
 * Wildcard patterns are translated to regular expressions by WildcardService and matched against
 * lower-cased file names. createNew, rename and delete report some failures as false, while copy
 * and createDirectoriesIfNecessary let their exceptions propagate.
 */
using System;
using System.Collections.Generic;

using System.Security;
using System.IO;
using System.Text.RegularExpressions;
using log4net;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.util {
	public class FileUtil {
		/// <summary>
		/// Joins with a backslash unless path already ends in one; e.g. ("C:\data", "a.txt") gives
		/// "C:\data\a.txt", a path ending in "/" still gets a backslash added, and a null or empty
		/// path returns name unchanged.
		/// </summary>
		public static String makeFullName(String path, String name) {
			if (path == null || path.Length == 0) {
				return name;
			}
			if (path.EndsWith("\\")) {
				return path + name;
			}
			return path + "\\" + name;
		}

		/**
		 * @param pattern can contain wildcards * and ?
		 */
		public static IList<String> listFilesRecursively(String path, String pattern) {
			IList<String> found = new List<String>();
			String wildcardPattern = WildcardService.translateWildcardsToRegExp(pattern);
			// The anchors force a match on the whole name, and file names are lower-cased before
			// matching.
			Regex regex = new Regex("^" + wildcardPattern + "$");
			DirectoryInfo dirInfo = new DirectoryInfo(path);
			foreach (FileInfo fileInfo in dirInfo.GetFiles()) {
				if ((regex.Match(fileInfo.Name.ToLowerInvariant())).Success) {
					// Results join the given path and the name with "/", and each directory's own
					// files are listed before its subdirectories are walked depth-first.
					found.Add(path + "/" + fileInfo.Name);
				}
			}
			foreach (DirectoryInfo subDirInfo in dirInfo.GetDirectories()) {
				// Get recursively files in subdirectory
				foreach (String f in listFilesRecursively(path + "/" + subDirInfo.Name, pattern)) {
					found.Add(f);
				}
			}
			return found;
		}

		public static FileInfo[] listFiles(String pattern) {
			FileInfo[] foundFiles = null;
			if (pattern.Contains("*") || pattern.Contains("?")) {
				// Find all files matching the search criteria
				// First separate directory from file part
				String directoryName;
				String fileName;
				int slash = pattern.LastIndexOf('/');
				int backSlash = pattern.LastIndexOf('\\');
				// Splits at whichever separator comes last; e.g. "logs/app*.txt" splits at
				// position 4 into directory "logs/" and file pattern "app*.txt", and with no
				// separator the current directory "." is searched.
				int separatorPos = slash > backSlash ? slash : backSlash;
				if (separatorPos >= 0) {
					directoryName = pattern.Substring(0, separatorPos + 1);
					fileName = WildcardService.translateWildcardsToRegExp(pattern.Substring(separatorPos + 1));
				} else {
					directoryName = ".";
					fileName = WildcardService.translateWildcardsToRegExp(pattern);
				}
				DirectoryInfo dir = new DirectoryInfo(directoryName);
				FileInfo[] files = null;
				try {
					files = dir.GetFiles();
				} catch (Exception) {
					return new FileInfo[0];
				}
				List<FileInfo> filteredFiles = new List<FileInfo>();
				Regex regex = new Regex("^" + fileName + "$");
				foreach (FileInfo file in files) {
					if (file.Attributes != FileAttributes.Directory) {
						if ((regex.Match(file.Name.ToLowerInvariant())).Success) {
							filteredFiles.Add(file);
						}
					}
				}
				foundFiles = filteredFiles.ToArray();
			} else {
				// The file name does not contain wildcards and should directly point to
				// a file
				FileInfo fi = new FileInfo(pattern);
				// A name without wildcards yields at most one file, and only if it exists.
				if (fi.Attributes != FileAttributes.Directory && fi.Exists) {
					foundFiles = new FileInfo[] { fi };
				}
			}
			// Callers always get an array, never null.
			if (foundFiles == null) {
				foundFiles = new FileInfo[0];
			}
			return foundFiles;
		}

		public static Boolean createDirectoriesIfNecessary(String outputFilename) {
			FileInfo file = new FileInfo(outputFilename);
			// DirectoryName is the parent of the output file; CreateDirectory does nothing when it
			// already exists, so this always returns true or throws.
			Directory.CreateDirectory(file.DirectoryName);
			return true;
		}

		public static Boolean exists(String fileName) {
			FileInfo file = new FileInfo(fileName);
			return file.Exists;
		}

		public static Boolean createNew(String fileName, Boolean createDirectories) {
			if (createDirectories) {
				FileUtil.createDirectoriesIfNecessary(fileName);
			}
			FileInfo file = new FileInfo(fileName);
			try {
				// FileMode.CreateNew throws IOException when the file already exists, so false
				// covers that case; the stream is closed at once, leaving an empty file.
				new FileStream(file.FullName, FileMode.CreateNew).Close();
				return true;
			} catch (IOException) {
				return false;
			}
		}

		public static Boolean rename(String fromFileName, String toFileName) {
			FileInfo file = new FileInfo(fromFileName);
			try {
				// Only IOException becomes false; other failures, such as access denied,
				// propagate.
				file.MoveTo(toFileName);
				return true;
			} catch (IOException) {
				return false;
			}
		}

		public static Boolean delete(String fileName) {
			FileInfo file = new FileInfo(fileName);
			try {
				file.Delete();
				return true;
			} catch (IOException) {
				return false;
			} catch (UnauthorizedAccessException) {
				return false;
			}
		}

		public static long copy(String sourceFileName, String destinationFileName) {
			// File.Copy without overwrite throws if the destination exists, and the returned
			// length is read from the source path once the copy has finished.
			File.Copy(sourceFileName, destinationFileName);
			FileInfo destinationFile = new FileInfo(sourceFileName);
			return destinationFile.Length;
		}

		public static String getFileNameWithoutExtension(String fileName) {
			if (fileName == null || fileName.Length == 0) {
				return "";
			}
			// Splits at the last dot anywhere in the string; e.g. "a.tar.gz" gives "a.tar" here
			// and "gz" from getExtension, and a dot in a directory part counts as well.
			int pos = fileName.LastIndexOf('.');
			if (pos < 0) {
				return fileName;
			}
			return fileName.Substring(0, pos);
		}
		public static String getExtension(String fileName) {
			if (fileName == null || fileName.Length == 0) {
				return "";
			}
			int pos = fileName.LastIndexOf('.');
			if (pos < 0) {
				return "";
			}
			return fileName.Substring(pos + 1);
		}
	}
}

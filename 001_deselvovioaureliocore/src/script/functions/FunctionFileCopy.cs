/*
 * Script function filecopy copies one file to another path, creating the destination's directories
 * first, and returns the byte count that FileUtil.copy reports. Any exception is logged and
 * returned as an invalid value rather than thrown.
 */
using System;
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util;
using log4net;

namespace de.selvovio.aurelio.core.script.functions {
	public class FunctionFileCopy : Function {
		#region Log4NET
		static readonly ILog logger = LogManager.GetLogger(typeof(FunctionFileCopy));
		#endregion

		public FunctionFileCopy()
			: base("filecopy", new FunctionSignature(
				"sourceFileName", typeof(ValueString),
				"destinationFileName", typeof(ValueString))) {
		}
		#region Function Members

		public override Value apply(IList<Value> args, Scope scope, Context context) {
			String sourceFileName = ((ValueString) args[0]).getVal();
			String destinationFileName = ((ValueString) args[1]).getVal();
			try {
				// Must run before the copy, because copying into a missing directory fails.
				FileUtil.createDirectoriesIfNecessary(destinationFileName);
				long count = FileUtil.copy(sourceFileName, destinationFileName);
				return new ValueNumeric(count, null);
			} catch (Exception e) {
				// Relative file names resolve against the process's current directory, so logging
				// it helps explain a file that was not found.
				logger.Info("File copy: current directory is: " + System.IO.Directory.GetCurrentDirectory());
				logger.Info("Error performing file copy:", e);
				return new ValueInvalid("Error perfoming fileCopy: " + e.Message);
			}
		}
		#endregion
	}
}

/*
 * Script function checksumok(calculated, received), which compares two checksum strings and
 * returns a boolean. A switch set from outside can force every comparison to succeed, and
 * mismatches are logged with both values escaped.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;
using de.selvovio.aurelio.core.util;
using log4net;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.functions
{
	public class FunctionChecksumOk:Function
	{
		private readonly ILog logger = LogManager.GetLogger(typeof (FunctionChecksumOk));

		/// <summary>
		/// When true, apply returns true even for differing checksums and logs nothing; it defaults
		/// to false.
		/// </summary>
		private bool ignoreChecksum;

		public FunctionChecksumOk(LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
			: base("checksumok", new FunctionSignature(
				"calculatedchecksum", typeof(ValueString),
				"receivedchecksum", typeof(ValueString)))
		{
		}

		public void setIgnoreChecksum(bool ignoreChecksum)
		{
			this.ignoreChecksum = ignoreChecksum;
		}

		public override Value apply(IList<Value> args, Scope scope, Context context)
		{
			ValueString calcChecksum = (ValueString) args[0];			
			ValueString recvChecksum = (ValueString)args[1];

			// Comparison is exact string equality, so "1A" and "1a" count as different.
			if (calcChecksum.getVal().Equals(recvChecksum.getVal()) || ignoreChecksum)
			{
				/*
				 * return Boolean true if checksums are identical, or if ignore checksum is on
				 */
				return new ValueBoolean(true);
			}
			else
			{
				logger.Warn("AC-FC-001: wrong checksum received. Expected '" + Chars.escapeByteString(calcChecksum.getVal()) + "' got '" + Chars.escapeByteString(recvChecksum.getVal()) + "'");
				return new ValueBoolean(false);
			}
		}

		public bool IsIgnoreChecksum
		{
			set { setIgnoreChecksum(value); }
		}
	}
}

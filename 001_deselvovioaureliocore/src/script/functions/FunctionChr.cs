/*
 * Script function chr turns one byte code or a collection of byte codes into a string, decoding
 * with an optional named encoding or Encoding.Default. Any other kind of first argument, or a
 * failure while casting, looking up the encoding or decoding, yields an error-severity invalid
 * value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.util;

namespace de.selvovio.aurelio.core.script.functions {
	public class FunctionChr : Function {

		public FunctionChr()

			: base("chr", new FunctionSignature(new FunctionArgumentDescriptor("code", typeof(Value)),
				new FunctionArgumentDescriptor("encoding", typeof(ValueString), true))) {
		}
		#region Function Members

		public override Value apply(IList<Value> args, Scope scope, Context context) {
			Value code = args[0];
			Value encoding = args[1];
			try {
				byte[] bstr;
				if (code is ValueNumeric) {
					// A single number becomes a one-byte array, so a number and a one-element list
					// holding that number decode to the same string.
					bstr = new byte[] { (byte)((ValueNumeric)code).getVal()};
				} else if (code is ValueCollection) {
					ValueCollection vc = (ValueCollection) code;
					bstr = new byte[vc.getCount()];
					int bi = 0;
					foreach (ValueCollectionItem vci in vc) {
						// Each item must hold a numeric value; any other item makes this cast
						// throw, and the catch below turns that into an invalid value.
						bstr[bi++] = (byte)((ValueNumeric)vci.getValue()).getVal();
					}
				} else {
					return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Chr: first paraemter must be number or list of numbers");
				}
				Encoding enc;
				if (encoding is ValueString) {
					enc = Encoding.GetEncoding(((ValueString)encoding).getVal());
				} else {
					enc = Encoding.Default;
				}
				return new ValueString(StringUtil.getString(bstr, enc));
			} catch (Exception e) {
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Asc: cannot convert character code " + code + "': ", e);
			}
		}
		#endregion
	}
}

/*
 * Script function asc turns a non-empty string into its byte codes under an optional named
 * encoding, falling back to Encoding.Default. An empty string, an unknown encoding name or a
 * failed conversion yields an error-severity invalid value instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions {
	public class FunctionAsc : Function {

		public FunctionAsc()

			: base("asc", new FunctionSignature(new FunctionArgumentDescriptor("string", typeof(ValueString)),
				new FunctionArgumentDescriptor("encoding", typeof(ValueString), true))) {
		}
		#region Function Members

		public override Value apply(IList<Value> args, Scope scope, Context context) {
			ValueString vstr = (ValueString) args[0];
			Value encoding = args[1];
			String str = vstr.getVal();
			if (str.Length < 1) {
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Asc: String is empty");
			}
			try {
				Encoding enc;
				// The encoding argument is optional; anything other than a string selects the
				// default encoding.
				if (encoding is ValueString) {
					enc = Encoding.GetEncoding(((ValueString)encoding).getVal());
				} else {
					enc = Encoding.Default;
				}
				byte[] bstr = enc.GetBytes(str);
				// One byte comes back as a plain number, e.g. "A" in an ASCII-compatible encoding
				// gives 65; a character encoded as two bytes gives a two-element list.
				if (bstr.Length == 1) {
					return new ValueNumeric(bstr[0] & 0xFF);
				}
				ValueList l = new ValueList();
				foreach (byte b in bstr) {
					l.add(new ValueNumeric(b & 0xFF), null);
				}
				return l;
			} catch (Exception e) {
				return new ValueInvalid(null, ValueInvalid.SEV_ERROR, "Asc: cannot convert character '" + str + "': ", e);
			}
		}
		#endregion
	}
}

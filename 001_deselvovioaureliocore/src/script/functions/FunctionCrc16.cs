/*
 * Computes a 16-bit CRC over a list, evaluating each element to a number and feeding it in as one
 * byte, with the polynomial and reflection settings held in the static fields; an empty list or a
 * non-numeric element yields an invalid value.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script.datatypes;

namespace de.selvovio.aurelio.core.script.functions
{
	/// <summary>
	/// crc value of a list of numbers
	/// </summary>
	public class FunctionCrc16 : Function
	{
		static int order = 16;
		static int polynom = 0x8005;
		static int crcinit = 0;
		static int crcxor = 0;
		static bool refin = true;
		static bool refout = true;

		public FunctionCrc16()
			: base ("crc16", new FunctionSignature ("list", typeof (ValueCollection)))
		{
		}

		/// <summary>
		/// Mirrors the lowest bitnum bits of crc and drops any higher bits; for example,
		/// reflect(0x01, 8) gives 0x80.
		/// </summary>
		private long reflect (long crc, int bitnum)
		{
			long i;
			long j=1;
			long crcout = 0;
			for (i=1<<(bitnum-1);i!=0;i>>=1)
			{
				if ((crc & i) != 0) crcout |= j;
				j<<= 1;
			}
			return crcout; 
		}

		public override Value apply (IList<Value> args, Scope scope, Context context)
		{
			ValueCollection list = (ValueCollection)args[0];
			if (list.getCount() < 1)
				return new ValueInvalid (null, 1, "crc16: empty list");
			
			long topbit = (long)(1<<(order-1));
			long mask = (long)(((topbit-1)<<1)|1);

			// calculate crc over all list elements
			long crc = crcinit;
			foreach (ValueCollectionItem vci in list)
			{
				Value n = vci.getValue().evaluate (scope, context, typeof (ValueNumeric));
				if (!typeof (ValueNumeric).IsAssignableFrom (n.GetType()))
					return new ValueInvalid (null, 1, "crc16: Wrong valuetype {1} in list", n.GetType().FullName);

				ValueNumeric num = (ValueNumeric) n;
				double val = num.getVal();
				
				// The cast drops any fraction, and only the low 8 bits are read by the reflection
				// and by the bit loop below.
				long byte_ = (long) val;
				if (refin)
					byte_ = reflect (byte_, 8);
				
				long bit;
				for (bit=0x80; bit!=0; bit>>=1)
				{
					long crcbit = crc & (long) (topbit);
						crc <<= 1;
					if ((byte_ & bit) != 0) crcbit ^= topbit;
					if (crcbit != 0) crc ^= (long) polynom;
				}
			}
			if (refout)
				crc = reflect (crc, order);
			crc ^= crcxor;
			// The left shifts let crc grow past 16 bits, and the mask (topbit 0x8000 gives 0xFFFF)
			// keeps only the CRC width.
			crc &= mask;
			return new ValueNumeric (crc);
		}
	}
}

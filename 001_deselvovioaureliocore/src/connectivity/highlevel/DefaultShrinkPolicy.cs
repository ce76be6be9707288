using System;
namespace de.selvovio.aurelio.core.connectivity.highlevel
{
	
	/// <summary>The default policy, which allows every field to be shrunk.</summary>
	
	public class DefaultShrinkPolicy:de.selvovio.aurelio.core.connectivity.highlevel.freeform.ShrinkPolicy
	{
		/// <summary>
		/// Returns true for every field name, so every field may be shrunk.
		/// </summary>
		public bool shouldShrink(String fieldName)
		{
			return true;
		}
	}
}

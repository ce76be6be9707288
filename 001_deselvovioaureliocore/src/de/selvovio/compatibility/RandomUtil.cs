/*
 * Shares one static Random across all callers and locks it around each draw, because System.Random
 * is not safe for concurrent use.
 */
using System;

namespace de.selvovio.compatibility {
	public class RandomUtil {
		private static Random random = new Random();
	   public static double NextDouble()  
	   {
			double result;
			
			lock (random) {
				result = random.NextDouble();               	
            }
			
			return result;
		}
	} 
}

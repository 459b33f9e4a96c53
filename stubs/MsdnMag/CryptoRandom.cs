/*
 * Stand-in for MsdnMag.CryptoRandom, which cannot be had here: a random number generator backed
 * by System.Security.Cryptography, with only the members the plug-in calls.
 */
using System;
using System.Security.Cryptography;

namespace MsdnMag
{
	public class CryptoRandom
	{
		private readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();

		/// <summary>A number at least minValue and less than maxValue, as Random.Next gives.</summary>
		public int Next(int minValue, int maxValue)
		{
			byte[] bytes = new byte[4];
			generator.GetBytes(bytes);
			double fraction = BitConverter.ToUInt32(bytes, 0) / (uint.MaxValue + 1.0);
			return minValue + (int)(fraction * ((long)maxValue - minValue));
		}
	}
}

/*
 * Accumulates message and byte counts from construction onward and reports peaks and averages. The
 * average getters return strings with two decimals, or "0.00" while there are no messages or no
 * elapsed time. Message counts and byte totals are fed by separate calls.
 */
using UnityEngine;

namespace Sybelor.Internals
{
	public class MessageStats
	{
		float startTime;
		long totalMessagesIn;
		long totalMessagesOut;
		long totalBytesIn;
		long totalBytesOut;
		long peakBytesIn;
		long peakBytesOut;

		public MessageStats()
		{
			startTime = Time.realtimeSinceStartup;
		}

		public void IncrementMessagesIn()
		{
			totalMessagesIn++;
		}

		public void IncrementMessagesOut()
		{
			totalMessagesOut++;
		}

		/// <summary>
		/// The peak is the largest single call, not a rate: AddBytesIn(40), (100), (60) gives a
		/// peak of 100 and a total of 200.
		/// </summary>
		public void AddBytesIn(int bytes)
		{
			if (bytes > peakBytesIn)
			{
				peakBytesIn = bytes;
			}
			totalBytesIn += bytes;
		}

		public void AddBytesOut(int bytes)
		{
			if (bytes > peakBytesOut)
			{
				peakBytesOut = bytes;
			}
			totalBytesOut += bytes;
		}

		public long GetPeakBytes_In()
		{
			return peakBytesIn;
		}

		public long GetPeakBytes_Out()
		{
			return peakBytesOut;
		}

		public string GetAverageBytesPerMessage_In()
		{
			if (totalMessagesIn > 0)
			{
				// For example, 200 bytes over 4 messages gives "50.00".
				return ((float)totalBytesIn / totalMessagesIn).ToString("0.00");
			}
			return "0.00";
		}

		public string GetAverageBytesPerMessage_Out()
		{
			if (totalMessagesOut > 0)
			{
				return ((float)totalBytesOut / totalMessagesOut).ToString("0.00");
			}
			return "0.00";
		}

		public string GetAverageBytesPerSecond_In()
		{
			if (getLifeTime() > 0)
			{
				// Averages over the whole lifetime since construction: 300 bytes after 2.0 seconds
				// gives "150.00".
				return (totalBytesIn / getLifeTime()).ToString("0.00");
			}
			return "0.00";
		}

		public string GetAverageBytesPerSecond_Out()
		{
			if (getLifeTime() > 0)
			{
				return (totalBytesOut / getLifeTime()).ToString("0.00");
			}
			return "0.00";
		}

		float getLifeTime()
		{
			return Time.realtimeSinceStartup - startTime;
		}
	}
}

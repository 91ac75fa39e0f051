/*
 * Builds one outgoing message in a fixed 50000-byte buffer. Clear rewinds the write position, each
 * Write appends, and GetBuffer with GetLength give the bytes to send. A string is written as a
 * short byte count followed by ASCII bytes, and numbers as BitConverter bytes, matching Reader.
 */
using System;
using UnityEngine;

namespace Sybelor.Internals
{
	public class Writer
	{
		private byte[] buffer;
		private int index;

		public Writer()
		{
			buffer = new byte[50000];
		}

		public void Clear()
		{
			index = 0;
		}

		public byte[] GetBuffer()
		{
			// The internal array itself: only the first GetLength bytes belong to the message, and
			// the next Clear and Write reuse it.
			return buffer;
		}

		public int GetLength()
		{
			return index;
		}

		public void WriteString(string value)
		{
			// ASCII encoding turns characters outside that range into '?'. On a little-endian
			// machine, "hi" becomes 02 00 68 69.
			byte[] data = System.Text.Encoding.ASCII.GetBytes(value);
			WriteShort((short)data.Length);
			for (int i = 0; i < data.Length; i++)
			{
				WriteByte(data[i]);
			}
		}

		public void WriteShort(short value)
		{
			byte[] data = BitConverter.GetBytes(value);
			for (int i = 0; i < data.Length; i++)
			{
				WriteByte(data[i]);
			}
		}

		public void WriteInt(int value)
		{
			byte[] data = BitConverter.GetBytes(value);
			for (int i = 0; i < data.Length; i++)
			{
				WriteByte(data[i]);
			}
		}

		public void WriteLong(long value)
		{
			byte[] data = BitConverter.GetBytes(value);
			for (int i = 0; i < data.Length; i++)
			{
				WriteByte(data[i]);
			}
		}

		public void WriteFloat(float value)
		{
			byte[] data = BitConverter.GetBytes(value);
			for (int i = 0; i < data.Length; i++)
			{
				WriteByte(data[i]);
			}
		}

		public void WriteDouble(double value)
		{
			byte[] data = BitConverter.GetBytes(value);
			for (int i = 0; i < data.Length; i++)
			{
				WriteByte(data[i]);
			}
		}

		public void WriteBool(bool value)
		{
			// One byte, which matches Reader's sizeof(bool).
			byte[] data = BitConverter.GetBytes(value);
			for (int i = 0; i < data.Length; i++)
			{
				WriteByte(data[i]);
			}
		}

		public void WriteByte(byte value)
		{
			// No growth: a write past 50000 bytes throws IndexOutOfRangeException.
			buffer[index++] = value;
		}
	}
}

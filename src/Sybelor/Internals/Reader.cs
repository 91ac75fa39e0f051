/*
 * Holds a copy of one received message and reads values from it in order. index points at the last
 * byte read, starting at -1, and every read advances it. Multi-byte values use BitConverter in the
 * machine's byte order, the same as Writer. ReadBytes returns a shared cache that the next read
 * overwrites, so each typed read converts it at once.
 */
using System;
using UnityEngine;

namespace Sybelor.Internals
{
	public class Reader
	{
		private byte[] buffer;
		private int length = 0;
		const int sizeBool = sizeof(bool);
		const int sizeShort = sizeof(short);
		const int sizeInt = sizeof(int);
		const int sizeLong = sizeof(long);
		const int sizeFloat = sizeof(float);
		const int sizeDouble = sizeof(double);

		byte[] readCache;

		int index = -1;

		public Reader()
		{
			buffer = new byte[50000];
			// 32767 bytes, the longest length a positive short string prefix can give.
			readCache = new byte[short.MaxValue];
		}

		/// <summary>
		/// Rejects lengths beyond either array, copies the first length bytes, and rewinds so the
		/// next read returns byte 0.
		/// </summary>
		public void Write(byte[] data, int length)
		{
			if (length < 0 || length > buffer.Length || length > data.Length)
			{
				throw new ArgumentOutOfRangeException("length");
			}
			for (int i = 0; i < length; i++)
			{
				buffer[i] = data[i];
			}
			this.length = length;
			index = -1;
		}

		public int GetLength()
		{
			return this.length;
		}

		public string ReadString()
		{
			// The prefix is a byte count: on a little-endian machine, 03 00 then three ASCII bytes
			// read as a three-character string. A negative count makes ReadBytes throw.
			short length = ReadShort();
			return System.Text.Encoding.ASCII.GetString(ReadBytes(length), 0, length);
		}

		public short ReadShort()
		{
			return BitConverter.ToInt16(ReadBytes(sizeShort), 0);
		}

		public int ReadInt()
		{
			return BitConverter.ToInt32(ReadBytes(sizeInt), 0);
		}

		public long ReadLong()
		{
			return BitConverter.ToInt64(ReadBytes(sizeLong), 0);
		}

		public float ReadFloat()
		{
			return BitConverter.ToSingle(ReadBytes(sizeFloat), 0);
		}

		public double ReadDouble()
		{
			return BitConverter.ToDouble(ReadBytes(sizeDouble), 0);
		}

		public bool ReadBool()
		{
			return BitConverter.ToBoolean(ReadBytes(sizeBool), 0);
		}

		public byte ReadByte()
		{
			if (index + 1 >= this.length)
			{
				throw new IndexOutOfRangeException("Attempted to read past the end of the received data");
			}
			index++;
			return buffer[index];
		}

		public byte[] ReadBytes(int length)
		{
			// Checks the unread remainder before reading anything: with length 10 and index 7, two
			// bytes remain, so ReadInt throws and index stays at 7.
			if (length < 0 || length > readCache.Length || length > this.length - (index + 1))
			{
				throw new ArgumentOutOfRangeException("length");
			}
			for (int i = 0; i < length; i++)
			{
				readCache[i] = ReadByte();
			}
			return readCache;
		}
	}
}

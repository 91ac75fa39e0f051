/*
 * Checks that a Reader given a Writer's buffer and length reads the values back in the order they
 * were written. Received copies a Writer's bytes into a fresh Reader. The tests also check that
 * integers are little-endian, that strings carry a 2-byte length prefix with one byte per
 * character, and that bad lengths and overruns are refused.
 */
using System;
using Sybelor.Internals;
using Xunit;

namespace Tests
{
    /// <summary>Sybelor's message format: what the Writer puts down, the Reader takes back in order.</summary>
    public class WireFormatTests
    {
        internal static Reader Received(Writer writer)
        {
            var reader = new Reader();
            reader.Write(writer.GetBuffer(), writer.GetLength());
            return reader;
        }

        [Fact]
        public void ReaderTakesBackWhatTheWriterWroteInOrderLittleEndianWithAsciiStrings()
        {
            var writer = new Writer();
            writer.WriteString("stale");
            // Clear drops the "stale" bytes, so the length check below and the first read both
            // start at the int.
            writer.Clear();
            writer.WriteInt(258);
            writer.WriteShort(-2);
            writer.WriteLong(long.MaxValue);
            writer.WriteFloat(1.5f);
            writer.WriteDouble(-0.25);
            writer.WriteBool(true);
            writer.WriteByte(0xFF);
            writer.WriteString("fr\u00f6g");
            // The string costs 2 bytes of prefix plus 4 bytes for its 4 characters.
            Assert.Equal(4 + 2 + 8 + 4 + 8 + 1 + 1 + 2 + 4, writer.GetLength());
            // 258 is 0x0102, so the low byte comes first: 2, 1, 0, 0.
            Assert.Equal(new byte[] { 2, 1, 0, 0 }, writer.GetBuffer()[..4]);

            var reader = Received(writer);
            Assert.Equal(258, reader.ReadInt());
            Assert.Equal(-2, reader.ReadShort());
            Assert.Equal(long.MaxValue, reader.ReadLong());
            Assert.Equal(1.5f, reader.ReadFloat());
            Assert.Equal(-0.25, reader.ReadDouble());
            Assert.True(reader.ReadBool());
            Assert.Equal(0xFF, reader.ReadByte());
            // The non-ASCII 'ö' comes back as '?'.
            Assert.Equal("fr?g", reader.ReadString());
            Assert.Throws<IndexOutOfRangeException>(() => reader.ReadByte());
        }

        [Fact]
        public void ShortMessageFailsBeforeAnyByteIsConsumed()
        {
            var reader = new Reader();
            reader.Write(new byte[] { 7, 0, 0 }, 3);
            // An int needs 4 bytes but only 3 are held, so the read fails without moving the
            // position and 7 is still read next.
            Assert.Throws<ArgumentOutOfRangeException>(() => reader.ReadInt());
            Assert.Equal(7, reader.ReadByte());
        }

        [Fact]
        public void NegativeStringLengthPrefixIsRefused()
        {
            var writer = new Writer();
            writer.WriteShort(-1);
            // These trailing bytes mean the failure comes from the negative prefix, not from
            // running out of data.
            writer.WriteInt(0);
            Assert.Throws<ArgumentOutOfRangeException>(() => Received(writer).ReadString());
        }

        [Fact]
        public void ReceivingMoreThanTheDataHoldsIsRefusedAndANewMessageReadsFromItsStart()
        {
            var reader = new Reader();
            Assert.Throws<ArgumentOutOfRangeException>(() => reader.Write(new byte[2], 3));
            reader.Write(new byte[] { 1, 2 }, 2);
            reader.ReadByte();
            // The new message replaces the old one, so its length is 1 and reading restarts at 9
            // instead of the leftover 2.
            reader.Write(new byte[] { 9 }, 1);
            Assert.Equal(1, reader.GetLength());
            Assert.Equal(9, reader.ReadByte());
        }

        [Fact]
        public void WritingPastTheFixedBufferThrows()
        {
            var writer = new Writer();
            writer.WriteString(new string('x', short.MaxValue));
            // The first string already used 2 + 32767 bytes, so 20002 more overrun the buffer.
            Assert.Throws<IndexOutOfRangeException>(() => writer.WriteString(new string('x', 20000)));
        }
    }
}

/*
 * Unit tests for the model classes' wire formats and rules. A Writer builds each stream,
 * WireFormatTests.Received turns it into the Reader that the receiving side parses, and Sent trims
 * a buffer to the bytes written so streams can be compared. The frog and fly tests round-trip a
 * full snapshot and then check update streams, where each changed field is sent as a tag byte
 * followed by its value and the stream ends with 0xFF. A change counts only once it passes a
 * tolerance measured from the last value sent or received. Other tests cover MinMax arithmetic,
 * the end-of-game texts under the invariant culture, and the size-driven Variables.
 */
using System.Globalization;
using FIO.Commons.Models;
using FIO.Frogs;
using FIO.Helpers;
using FIO.Server.Helpers;
using Start;
using Sybelor.Internals;
using Xunit;

namespace Tests
{
    /// <summary>The sub-server's snapshot and update streams, ranges and end-of-game texts.</summary>
    public class ModelRulesTests
    {
        /// <summary>
        /// Starts a stream with the given raw bytes, so that an expected update can be built by
        /// hand with tags and values written in order.
        /// </summary>
        static Writer Bytes(params byte[] values)
        {
            var writer = new Writer();
            foreach (byte value in values) writer.WriteByte(value);
            return writer;
        }

        /// <summary>
        /// GetBuffer can be longer than the data written, so only the first GetLength bytes are
        /// compared.
        /// </summary>
        static byte[] Sent(Writer writer) => writer.GetBuffer()[..writer.GetLength()];

        [Fact]
        public void FrogSnapshotCarriesEveryFieldInOrderAndBecomesTheBaseline()
        {
            var sender = new FrogData { playerId = 1, networkId = 2, name = "alice", assetName = 3, collectionState = 4,
                collectionPosX = 5, collectionPosY = 6, flies = 7, jumpPosX = 8, jumpPosY = 9, rotY = 10,
                autoRotate = true, currentPosX = 11, currentPosY = 12 };
            var snapshot = new Writer();
            sender.WriteInitial(snapshot);
            var frog = new FrogData();
            frog.ReadInitial(WireFormatTests.Received(snapshot));
            var again = new Writer();
            frog.WriteInitial(again);
            // Writing again what was read gives the same bytes, which shows that each field
            // survives the round trip and is read in the order it was written.
            Assert.Equal(Sent(snapshot), Sent(again));
            Assert.Equal(12, frog.currentPosY);
            // The values just read become the baseline, so there is nothing left to send.
            Assert.False(frog.UpdateRequired());

            frog.Reset();
            // Reset leaves the name as an empty string, not null.
            Assert.Equal(string.Empty, frog.name);
        }

        [Fact]
        public void FrogUpdateSendsOnlyTaggedChangesBeyondTheToleranceThenTheTerminator()
        {
            var sender = new FrogData();
            sender.collectionPosX = 0.05f;
            sender.currentPosX = 5;
            // A change of 0.05 in collectionPosX stays within the tolerance, and moving
            // currentPosX by 5 triggers nothing either, so currentPosX is not one of the tracked
            // fields.
            Assert.False(sender.UpdateRequired());
            var unchanged = new Writer();
            Assert.False(sender.WriteUpdate(unchanged));
            // With nothing to send, WriteUpdate returns false but still writes the 0xFF
            // terminator.
            Assert.Equal(new byte[] { 0xFF }, Sent(unchanged));

            // A change of 0.06 from the baseline of 0 passes the tolerance, and flies changes from
            // 0 to 3.
            sender.collectionPosX = 0.06f;
            sender.flies = 3;
            Assert.True(sender.UpdateRequired());
            var update = new Writer();
            Assert.True(sender.WriteUpdate(update));
            // Writing the update makes the values just sent the new baseline.
            Assert.False(sender.UpdateRequired());
            // The expected stream is tag 0x04 with the float 0.06 for collectionPosX, then tag
            // 0x06 with the int 3 for flies, then 0xFF.
            var expected = Bytes(0x04);
            expected.WriteFloat(0.06f);
            expected.WriteByte(0x06);
            expected.WriteInt(3);
            expected.WriteByte(0xFF);
            Assert.Equal(Sent(expected), Sent(update));

            // The name is not part of the update, so the receiver keeps "kept".
            var receiver = new FrogData { name = "kept" };
            receiver.ReadUpdate(WireFormatTests.Received(update));
            Assert.Equal((0.06f, 3, "kept"), (receiver.collectionPosX, receiver.flies, receiver.name));
            Assert.False(receiver.UpdateRequired());
        }

        [Fact]
        public void FrogUpdateTagWithNoFieldReadsNoValue()
        {
            // Tag 0x01 is followed directly by tag 0x06. If 0x01 read a value it would consume the
            // bytes after it, and flies would not come out as 7.
            var stream = Bytes(0x01, 0x06);
            stream.WriteInt(7);
            stream.WriteByte(0xFF);
            var frog = new FrogData();
            frog.ReadUpdate(WireFormatTests.Received(stream));
            Assert.Equal(7, frog.flies);
        }

        [Fact]
        public void FlyDriftBelowTheToleranceAddsUpUntilItIsSent()
        {
            var sender = new FlyData { targetFrogId = 4, startPosX = 1, startPosY = 2 };
            var snapshot = new Writer();
            sender.WriteInitial(snapshot);
            var fly = new FlyData();
            fly.ReadInitial(WireFormatTests.Received(snapshot));
            Assert.Equal((4, 1f, 2f), (fly.targetFrogId, fly.startPosX, fly.startPosY));
            Assert.False(fly.UpdateRequired());

            // 2.04 is only 0.04 away from the baseline of 2, so nothing is sent and the baseline
            // stays at 2. At 2.08 the drift is measured from 2 (0.08), not from 2.04, so it is
            // sent.
            fly.startPosY = 2.04f;
            Assert.False(fly.UpdateRequired());
            fly.startPosY = 2.08f;
            fly.targetFrogId = 5;
            var update = new Writer();
            Assert.True(fly.WriteUpdate(update));
            // Only the changed fields appear: tag 0x00 with targetFrogId 5, then tag 0x02 with
            // startPosY 2.08. startPosX did not change and is left out.
            var expected = Bytes(0x00);
            expected.WriteInt(5);
            expected.WriteByte(0x02);
            expected.WriteFloat(2.08f);
            expected.WriteByte(0xFF);
            Assert.Equal(Sent(expected), Sent(update));

            sender.ReadUpdate(WireFormatTests.Received(update));
            Assert.Equal((5, 1f, 2.08f), (sender.targetFrogId, sender.startPosX, sender.startPosY));
            // Reading an update also sets the receiver's baseline, so the original sender has
            // nothing pending afterwards.
            Assert.False(sender.UpdateRequired());
        }

        [Fact]
        public void MinMaxClampsOffsetsAndValuesIntoTheRange()
        {
            var range = new MinMax { min = 2, max = 6 };
            // With min 2 and max 6, GetValue(t) works out as 2 + t × 4, so 0.5 gives 4. Values of
            // t outside 0 to 1 are clamped, so 1.5 gives 6 and -1 gives 2.
            Assert.Equal(4, range.GetValue(0.5f));
            Assert.Equal(6, range.GetValue(1.5f));
            Assert.Equal(2, range.GetValue(-1));
            // GetValueNormalized does the reverse: (3 − 2) / 4 = 0.25, and values outside the
            // range clamp to 1 and 0.
            Assert.Equal(0.25f, range.GetValueNormalized(3));
            Assert.Equal(1, range.GetValueNormalized(10));
            Assert.Equal(0, range.GetValueNormalized(-5));
            // Both random bounds are above 1, so the result is clamped to the maximum, 6, whatever
            // the draw.
            Assert.Equal(6, range.RandomRange(1.5f, 2));
            Assert.True(range.InRangeInclusive(6));
            // The exclusive check rejects the maximum itself but accepts 5.9 just below it.
            Assert.False(range.InRangeExclusive(6));
            Assert.True(range.InRangeExclusive(5.9f));
        }

        /// <summary>
        /// Writes the fields in the order the constructor reads them: stat id, killer id, killer
        /// name, coins earned, points, best today, best of all time.
        /// </summary>
        static EndOfGameStats Stats(string killer, int points, int bestToday, int bestAllTime)
        {
            var writer = new Writer();
            writer.WriteInt(1);
            writer.WriteInt(2);
            writer.WriteString(killer);
            writer.WriteInt(3);
            writer.WriteInt(points);
            writer.WriteInt(bestToday);
            writer.WriteInt(bestAllTime);
            return new EndOfGameStats(WireFormatTests.Received(writer));
        }

        [Fact]
        public void EndOfGameTextsNameTheKillerAndCompareWithTheBests()
        {
            var culture = CultureInfo.CurrentCulture;
            // Under the invariant culture, 12345 is shown as "12,345". The previous culture is put
            // back in finally so that later tests are not affected.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // An empty killer name is shown as Unknown. A best-today of 0 gives the
                // first-score-today text, and a best-of-all-time of -1 gives the first-ever text.
                var unknown = Stats("", 12345, 0, -1);
                Assert.Equal((1, 2, 3, 0L), (unknown.statId, unknown.killerPlayerId, unknown.coinsEarned, unknown.bestPointsToday));
                Assert.Equal("You scored <b>12,345</b> points, and were killed by <b><color=#FF7900FF>Unknown</color></b>", unknown.GetTopLineStat());
                Assert.Equal("This is your first score today.", unknown.GetPointsTodayComparison());
                Assert.Equal("This is your first ever score.", unknown.GetPointsAllTimeComparison());

                // 1500 equals the day's best of 1500, so the text only reports that best. It is
                // above the all-time best of 1000, so it counts as a new best ever.
                var tie = Stats("bob", 1500, 1500, 1000);
                Assert.Equal("You scored <b>1,500</b> points, and were killed by", tie.GetTopLineStat());
                Assert.Equal("Your best score today is <b>1,500</b>.", tie.GetPointsTodayComparison());
                Assert.Equal("You've set a new best-ever score of <b>1,500</b>!", tie.GetPointsAllTimeComparison());

                // 20 is above the day's best of 10 but below the all-time best of 30, so the daily
                // text reports a new best and the all-time text reports 30.
                var daily = Stats("bob", 20, 10, 30);
                Assert.Equal("You've set a new daily best of <b>20</b>!", daily.GetPointsTodayComparison());
                Assert.Equal("Your best score of all time is <b>30</b>.", daily.GetPointsAllTimeComparison());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }

    public class VariablesTests : SceneTest
    {
        [Fact]
        public void VariablesFollowSizeLargerIsSlowerAndAiJumpsShorter()
        {
            Scenes.NewGame().gameObject.SetActive(true);
            var variables = new Variables();
            variables.Update(9);
            // At size 9 the normalized size is 0.5, the camera size 32.5 and the movement speed
            // 21. At size 15 the camera size grows to 45 and the speed drops to 12.
            Assert.Equal((0.5f, 32.5f, 21f), (variables.sizeNormalized, variables.cameraSize, variables.movementSpeed));
            variables.Update(15);
            Assert.Equal((45f, 12f, 45f), (variables.cameraSize, variables.movementSpeed, variables.jumpDistance.max));
            variables.Update(15, true);
            Assert.Equal(45f, variables.jumpDistance.max);
            variables.Update(3, true);
            // When the second argument is true, size 15 still gives a maximum jump distance of 45,
            // but size 3 gives 20 × 0.6 = 12.
            Assert.Equal(20 * 0.6f, variables.jumpDistance.max);
        }
    }
}

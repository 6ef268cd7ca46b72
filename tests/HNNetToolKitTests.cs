/*
 * Checks HNNetToolKit's struct-to-bytes marshalling and its GB2312 text helpers on fixed inputs.
 */
using Tools;
using Xunit;

namespace HNNet.Tests
{
    public class HNNetToolKitTests
    {
        private readonly HNNetToolKit kit = HNNetToolKit.Instance;

        [Fact]
        public void StructRoundTripsThroughBytes()
        {
            var score = new Score { UserID = 258, Points = -1 };
            byte[] bytes = kit.StructToBytes(score);

            // 258 is 0x0102 and -1 is all ones, so the two little-endian int fields come out as
            // 2,1,0,0 and then four 255s, in field order.
            Assert.Equal(new byte[] { 2, 1, 0, 0, 255, 255, 255, 255 }, bytes);
            Assert.Equal(score, (Score)kit.BytesToStruct(bytes, typeof(Score)));
        }

        [Fact]
        public void StructArrayOfUnevenLengthIsNull()
        {
            // Seven bytes cannot be split into 8-byte Score records, so the result is null rather
            // than a partial array.
            Assert.Null(kit.BytesToStructArray(new byte[7], typeof(Score)));
        }

        [Fact]
        public void Gb2312TextGoesThroughCp936()
        {
            sbyte[] bytes = kit.StringToSbyteArray("你好");

            Assert.Equal(new byte[] { 0xC4, 0xE3, 0xBA, 0xC3 }, kit.SbyteToByte(bytes));
            // Reading stops at the 0, so the byte after it does not reach the string.
            Assert.Equal("你好", kit.SbyteArrayToString(new sbyte[] { -60, -29, -70, -61, 0, 65 }));
        }
    }
}

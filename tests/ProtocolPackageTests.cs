/*
 * Round-trips ProtocolPackage. CreatPackage builds the wire bytes, Getpackage returns them, and
 * ParsePackage reads them back into header fields and payload. The cases are a struct payload, no
 * payload and a length that disagrees with the header.
 */
using System.Linq;
using Common;
using Tools;
using Xunit;

namespace HNNet.Tests
{
    public class ProtocolPackageTests
    {
        [Fact]
        public void CreatedStructPackageParsesBackWithHeaderAndPayload()
        {
            var score = new Score { UserID = 7, Points = -3 };
            var sent = new ProtocolPackage();
            sent.CreatPackage(1, 2, 3, 4, score);

            var got = new ProtocolPackage();
            got.ParsePackage(sent.Getpackage());

            Assert.Equal(new uint[] { 1, 2, 3, 4 }, new[] { got.MainID, got.AssID, got.HandleCode, got.Reserve });
            // MessageSize counts the 20-byte header plus the 8-byte Score, giving 28.
            Assert.Equal(20 + 8, got.MessageSize);
            Assert.Equal(score, (Score)HNNetToolKit.Instance.BytesToStruct(got.GetData(), typeof(Score)));
        }

        [Fact]
        public void HeaderOnlyPackageIsTwentyBytesWithoutPayload()
        {
            var sent = new ProtocolPackage();
            sent.CreatPackage(5, 6, 0, 0);

            var got = new ProtocolPackage();
            got.ParsePackage(sent.Getpackage());

            Assert.Equal(20, sent.GetPackageSize());
            Assert.Equal(5u, got.MainID);
            Assert.Equal(6u, got.AssID);
            // With no payload, GetDataSize reports -1, not 0.
            Assert.Equal(-1, got.GetDataSize());
        }

        [Fact]
        public void SizeThatDisagreesWithLengthLeavesPayloadUnset()
        {
            var sent = new ProtocolPackage();
            sent.CreatPackage(1, 2, 0, 0, new Score { UserID = 1, Points = 2 });
            // The extra byte makes the array 29 bytes while the header still says 28.
            byte[] longer = sent.Getpackage().Concat(new byte[] { 9 }).ToArray();

            var got = new ProtocolPackage();
            got.ParsePackage(longer);

            // The header fields are still read, but the payload is left null because the sizes
            // disagree.
            Assert.Equal(1u, got.MainID);
            Assert.Null(got.GetData());
        }
    }
}

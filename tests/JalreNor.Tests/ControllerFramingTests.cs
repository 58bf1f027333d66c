using System.IO;
using System.Threading.Tasks;
using Veltelio.Util;
using Xunit;

namespace JalreNor.Tests
{
    public class ControllerFramingTests
    {
        [Fact]
        public async Task ReaderHandsOutBytesThenReportsTheClosedLink()
        {
            var reader = new SingleByteReader(new MemoryStream(new byte[] { 0x01, (byte)'o', 0x02 }));

            Assert.Equal(0x01, await reader.Read());
            Assert.Equal((byte)'o', await reader.Read());
            Assert.Equal(0x02, await reader.Read());
            await Assert.ThrowsAsync<IOException>(() => reader.Read());
        }
    }
}

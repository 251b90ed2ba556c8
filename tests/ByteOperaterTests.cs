/*
 * Checks that Byte2Short reads the first byte as the high byte: FF FE gives -2.
 */
using SmartDownload.Framework;
using Xunit;

namespace SmartDownload.Tests
{
    public class ByteOperaterTests
    {
        [Fact]
        public void Byte2ShortReadsNegativeValues()
        {
            Assert.Equal((short)-2, ByteOperater.Byte2Short(new byte[] { 0xFF, 0xFE }));
        }
    }
}

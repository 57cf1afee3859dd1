/*
 * Checks how AghHeader reads a file. Each test builds an .agh image with TestGame.Bytes: the
 * 128-byte header, an optional embedded DDS header, then the levels smallest first, each between
 * 4-byte pads. Fetch runs FetchHeaders over that image. The tests then check the DDS header that
 * is built from the texture type or read from the file, the offsets of the levels, and the FourCC
 * bytes.
 */
using System.IO;
using System.Text;
using Headers;
using Xunit;

namespace AghView.Tests
{
    /// <summary>
    /// The header rules that listing, previewing and saving rest on.
    /// </summary>
    public class AghHeaderTests
    {
        /// <summary>
        /// The bytes are wrapped in a memory stream, so FetchHeaders reads them the way it reads a
        /// file on disk.
        /// </summary>
        static AghHeader Fetch(byte[] file)
        {
            AghHeader header = new AghHeader();
            header.FetchHeaders(new BinaryReader(new MemoryStream(file)));
            return header;
        }

        [Theory]
        // RGB with a pitch, mipmapped and complex.
        [InlineData(10, 0x100F, 8, 0x40, 0xF800, 0x07E0, 0x1F, 0, 0x401008)]
        // RGB with alpha; the alpha mask reaches the sign bit.
        [InlineData(7, 0x100F, 16, 0x41, 0xFF0000, 0xFF00, 0xFF, unchecked((int)0xFF000000), 0x401008)]
        // Type 8 gets no pitch.
        [InlineData(8, 0x1007, 0, 0x41, 0x7C00, 0x3E0, 0x1F, 0x8000, 0x401008)]
        // Luminance with alpha: the alpha flag is set again over the luminance flag.
        [InlineData(3, 0x1007, 0, 0x20001, 0xFF, 0, 0, 0xFF00, 0x1002)]
        // Four bits of luminance below four of alpha.
        [InlineData(2, 0x1007, 0, 0x20001, 0xF, 0, 0, 0xF0, 0x1002)]
        // A compressed type is described by its FourCC.
        [InlineData(13, 0x100F, 12, 0x4, 0xFF0000, 0xFF00, 0xFF, 0, 0x401008)]
        // Alpha alone.
        [InlineData(1, 0x1007, 0, 0x1, 0, 0, 0, 0xFF, 0x1002)]
        // A stored type of 0x10000 is read as type 0, luminance alone.
        [InlineData(0x10000, 0x1007, 0, 0x20000, 0xFF, 0, 0, 0, 0x1000)]
        public void FetchHeadersBuildsTheDdsHeaderFromTheType(int type, int flags, int pitch, int pixelFlags, int red, int green, int blue, int alpha, int caps)
        {
            // Every case is a 4x2 texture with one 8-byte level, so each difference in the
            // expected fields comes from the type alone; the row for 0x10000 expects dwTextureType
            // 0, so the stored value is not taken whole.
            AghHeader header = Fetch(TestGame.Bytes(type, 4, 2, null, new byte[8]));
            DDSHeader dds = header.ddsHeader;
            Assert.Equal(type == 0x10000 ? 0 : type, header.dwTextureType);
            Assert.Equal(0x20534444, dds.dwMagic);
            Assert.Equal(new[] { 4, 2 }, new[] { dds.dwWidth, dds.dwHeight });
            Assert.Equal(flags, dds.dwFlags);
            // The pitch is the width times the bytes per pixel: type 10 (16 bits) gives 4 × 2 = 8
            // and type 7 (32 bits) gives 4 × 4 = 16; types without a pitch flag keep 0.
            Assert.Equal(pitch, dds.dwPitchOrLinearSize);
            Assert.Equal(pixelFlags, dds.ddpfPixelFormat.dwFlags);
            Assert.Equal(new[] { red, green, blue, alpha }, new[] { dds.ddpfPixelFormat.dwRBitMask, dds.ddpfPixelFormat.dwGBitMask, dds.ddpfPixelFormat.dwBBitMask, dds.ddpfPixelFormat.RGBAlphaBitMask });
            Assert.Equal(caps, dds.ddsCaps.dwCaps1);
        }

        [Fact]
        public void FetchHeadersReadsTheEmbeddedDdsHeader()
        {
            // The embedded header's fields come back exactly as TestGame.Dds stored them,
            // including the made-up FourCC "ABCD" and caps 0x1000, so none of them is rebuilt from
            // type 7.
            AghHeader header = Fetch(TestGame.Bytes(7, 8, 4, TestGame.Dds(8, 4, 0x41, "ABCD", 32, 0xFF0000, 0xFF00, 0xFF, 0x11), new byte[8]));
            PXFMT format = header.ddsHeader.ddpfPixelFormat;
            Assert.Equal(1, header.dwWithDDS);
            Assert.Equal(new[] { 0x20534444, 124, 0x1007, 8, 4 }, new[] { header.ddsHeader.dwMagic, header.ddsHeader.dwSize, header.ddsHeader.dwFlags, header.ddsHeader.dwWidth, header.ddsHeader.dwHeight });
            Assert.Equal(new[] { 32, 0x41, 32, 0xFF0000, 0xFF00, 0xFF, 0x11 }, new[] { format.dwSize, format.dwFlags, format.dwRGBBitCount, format.dwRBitMask, format.dwGBitMask, format.dwBBitMask, format.RGBAlphaBitMask });
            Assert.Equal("ABCD", Encoding.ASCII.GetString(format.dwFourCC));
            Assert.Equal(0x1000, header.ddsHeader.ddsCaps.dwCaps1);
        }

        [Fact]
        public void GetOffsetFindsLevelsStoredSmallestFirst()
        {
            // The stored sizes are the lengths plus 8 for the pads: 72, 24 and 12, written
            // smallest first. Level 2 starts 4 bytes past the header, level 1 also skips the 12
            // bytes of level 2, and level 0 skips 24 more.
            AghHeader header = Fetch(TestGame.Bytes(7, 4, 4, null, new byte[64], new byte[16], new byte[4]));
            Assert.Equal(128 + 24 + 12 + 4, header.getOffset(0));
            Assert.Equal(128 + 12 + 4, header.getOffset(1));
            Assert.Equal(128 + 4, header.getOffset(2));
            // With an embedded DDS header counted, every offset moves by a further 128 bytes, so
            // level 2 sits at 256 + 4.
            header.dwWithDDS = 1;
            Assert.Equal(256 + 4, header.getOffset(2));
        }

        [Fact]
        public void GetFourCCWritesCodesForDxtTypesAndOneByteForTheOthers()
        {
            AghHeader header = new AghHeader();
            header.getFourCC(13);
            Assert.Equal("DXT1", Encoding.ASCII.GetString(header.ddsHeader.ddpfPixelFormat.dwFourCC));
            header.getFourCC(15);
            Assert.Equal("DXT3", Encoding.ASCII.GetString(header.ddsHeader.ddpfPixelFormat.dwFourCC));
            header.getFourCC(16);
            Assert.Equal("DXT5", Encoding.ASCII.GetString(header.ddsHeader.ddpfPixelFormat.dwFourCC));
            header.getFourCC(10);
            // The same array is reused, so after type 10 the last three bytes still hold "XT5"
            // from the DXT5 call: only the first byte is replaced, here with 23.
            Assert.Equal(new byte[] { 23, (byte)'X', (byte)'T', (byte)'5' }, header.ddsHeader.ddpfPixelFormat.dwFourCC);
        }
    }
}

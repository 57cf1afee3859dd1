/*
 * Reads a 128-byte texture header from a binary stream and fills a DDS-style header for it, either
 * by reading one stored right after it or by building one from a numeric texture type. PXFMT,
 * CAPS2 and DDSHeader are plain field holders with flag constants, and AghHeader owns one
 * DDSHeader that FetchHeaders fills. When no DDS header is stored, FetchHeaders builds its sizes,
 * flags, bit masks and caps from the per-type lookup methods. getFormat maps the same type to a
 * Direct3D Format. getOffset uses the mip count and sizes that FetchHeaders read, so it needs
 * FetchHeaders to run first.
 */
using System;
using System.IO;
using Microsoft.DirectX.Direct3D;
namespace Headers
{
    /// <summary>
    /// Pixel format block of a DDS header: eight four-byte fields, 32 bytes, which is the default
    /// of dwSize. The DDPF_ constants are instance fields, not const, so they are read through an
    /// instance.
    /// </summary>
    public class PXFMT
    {
        public int dwSize = 32;
        public int dwFlags = 0;
        /// <summary>
        /// Four bytes, so FetchHeaders can copy them straight from the stream. getFourCC either
        /// replaces the whole array or only sets element 0.
        /// </summary>
        public byte[] dwFourCC = new byte[4];
        public int dwRGBBitCount = 0;
        public int dwRBitMask = 0;
        public int dwGBitMask = 0;
        public int dwBBitMask = 0;
        /// <summary>
        /// Alpha mask; for luminance types it sits just above the luminance bits.
        /// </summary>
        public int RGBAlphaBitMask = 0;

        public int DDPF_ALPHAPIXELS = 0x1;
        public int DDPF_ALPHAONLY = 0x2;
        public int DDPF_FOURCC = 0x4;        
        public int DDPF_RGB = 0x40;
        public int DDPF_LUMPIXELS = 0x00020000;        
    }

    /// <summary>
    /// Caps block of a DDS header. FetchHeaders sets dwCaps2 to 0 when it builds a header, so the
    /// cube map and volume constants only matter in a header read from the file.
    /// </summary>
    public class CAPS2
    {
        public int dwCaps1 = 0;
        public int dwCaps2 = 0;
        public int[] dwReserved = new int[2];
        
        //DDS_HEADER.dwCaps2
        public int DDSCAPS2_CUBEMAP = 0x00000200;
        public int DDSCAPS2_CUBEMAP_POSITIVEX = 0x00000400;
        public int DDSCAPS2_CUBEMAP_NEGATIVEX = 0x00000800;
        public int DDSCAPS2_CUBEMAP_POSITIVEY = 0x00001000;
        public int DDSCAPS2_CUBEMAP_NEGATIVEY = 0x00002000;
        public int DDSCAPS2_CUBEMAP_POSITIVEZ = 0x00004000;
        public int DDSCAPS2_CUBEMAP_NEGATIVEZ = 0x00008000;
        public int DDSCAPS2_VOLUME = 0x00200000;
    }

    //=============================================================
    //DDS Header
    //-------------------------------------------------------------
    public class DDSHeader
    {
        /// <summary>
        /// Same value that makeFourCC('D','D','S',' ') returns, so a built header matches the
        /// default.
        /// </summary>
        public int dwMagic = 0x20534444;
        public int dwSize = 124;
        public int dwFlags = 0;
        public int dwHeight = 0;
        public int dwWidth = 0;
        public int dwPitchOrLinearSize = 0;
        public int dwDepth = 0;
        public int dwMipMapCount = 0;
        /// <summary>
        /// 11 ints, which take the 44 bytes FetchHeaders copies in when it reads an embedded
        /// header.
        /// </summary>
        public int[] dwReserved1 = new int[11];

        public PXFMT ddpfPixelFormat = new PXFMT();
        public CAPS2 ddsCaps = new CAPS2();

        public int dwReserved2 = 0;

        //DDS_HEADERS.Flags values
        public int DDSD_CAPS         = 0x00000001;
        public int DDSD_HEIGHT       = 0x00000002;
        public int DDSD_WIDTH        = 0x00000004;
        public int DDSD_PITCH        = 0x00000008;
        public int DDSD_PIXELFORMAT  = 0x00001000;
        public int DDSD_MIPMAPCOUNT  = 0x00020000;
        public int DDSD_LINEARSIZE   = 0x00080000;
        public int DDSD_DEPTH        = 0x00800000;

        //DDS_HEADER.dwCaps values
	    public int DDSCAPS_ALPHAMAP  = 0x00000002;
	    public int DDSCAPS_COMPLEX   = 0x00000008;
	    public int DDSCAPS_TEXTURE   = 0x00001000;
	    public int DDSCAPS_MIPMAP    = 0x00400000;
    }
    //-------------------------------------------------------------

    //===============================================================
    //AGH Header
    //---------------------------------------------------------------
    public class AghHeader
    {
        /// <summary>
        /// Takes both the first and the sixth int of the file header.
        /// </summary>
        public int dwReserved;
        /// <summary>
        /// Stays -1 until FetchHeaders runs. Every lookup method treats -1 as an unlisted type.
        /// </summary>
        public int dwTextureType = -1;
        public int dwWidth = 0;
        public int dwHeight = 0;
        public int dwMipMapCount = 0;
        /// <summary>
        /// One size per mip level, 16 ints, filled from 64 raw bytes. getOffset adds these up.
        /// </summary>
        public int[] dwMipMapSize=new int[16];
        /// <summary>
        /// 0 makes FetchHeaders build the DDS header and 1 makes it read one from the stream. Any
        /// other value leaves ddsHeader at its defaults. It also scales the base offset in
        /// getOffset.
        /// </summary>
        public int dwWithDDS=0;
        public int[] dwReserved1=new int[9];

        public DDSHeader ddsHeader = new DDSHeader();
        
        /// <summary>
        /// Packs four characters little-endian, with ch0 in the lowest byte. Each char is cast to
        /// byte, so only its low eight bits count.
        /// </summary>
        public int makeFourCC(char ch0, char ch1, char ch2, char ch3)  
        {        
            return ((byte)ch0 | ((byte)ch1 << 8) | ((byte)ch2 << 16) | ((byte)ch3 << 24));        
        }    

        /// <summary>
        /// Reads six ints, 64 bytes of mip sizes, one int and 36 reserved bytes, 128 bytes in all.
        /// ReadInt32 throws EndOfStreamException on a short stream. If ReadBytes returns fewer
        /// bytes than asked, BlockCopy throws ArgumentException.
        /// </summary>
        public void FetchHeaders(BinaryReader bfile)
        {
            dwReserved=bfile.ReadInt32();
	        dwTextureType=bfile.ReadInt32();
	        // The value 0x10000 is treated as type 0, so the lookups give it 8-bit luminance.
	        if(dwTextureType==0x10000) dwTextureType=0;	
	        dwWidth=bfile.ReadInt32();
	        dwHeight=bfile.ReadInt32();
	        dwMipMapCount=bfile.ReadInt32();
	        dwReserved=bfile.ReadInt32();

	        // Copies the bytes into the int array, so each group of four bytes becomes one mip
	        // size in the machine's byte order.
	        Buffer.BlockCopy(bfile.ReadBytes(64), 0, dwMipMapSize, 0, 64);
        
	        dwWithDDS=bfile.ReadInt32();

	        Buffer.BlockCopy(bfile.ReadBytes(36), 0, dwReserved1, 0, 36);
           
	        if(dwWithDDS==0)
	        {	
                //fill magic bytes, DDS_HEADER.magic
		        ddsHeader.dwMagic = makeFourCC('D','D','S',' ');
		        //fill dwSize, DDS_HEADER.dwSize
		        ddsHeader.dwSize = 124;
		        //fill flags, DDS_HEADER.flags
		        ddsHeader.dwFlags=ddsHeader.DDSD_CAPS | ddsHeader.DDSD_PIXELFORMAT |
            		        ddsHeader.DDSD_WIDTH | ddsHeader.DDSD_HEIGHT;
        

		        // Pitch applies to the uncompressed types above 4 except 8. Types 13 to 16 also
		        // pass this test.
		        if(dwTextureType>4 && dwTextureType!=8)
			        ddsHeader.dwFlags |= ddsHeader.DDSD_PITCH;        
        		
		        ddsHeader.dwHeight=dwHeight;
		        ddsHeader.dwWidth=dwWidth;

		        if(dwTextureType>4 && dwTextureType!=8)
		        {
			        // Bytes per row from bits per pixel. For example, type 5 at width 256 gives
			        // 24*256/8 = 768. An unlisted type gives a depth of -1 and so a negative
			        // pitch.
			        ddsHeader.dwPitchOrLinearSize=getDepth(dwTextureType)*dwWidth/8;
			        ddsHeader.dwDepth=0;
		        }
        		
		        // Types above 4 start from FOURCC or RGB. Types 0 to 4 start from the flags'
		        // default of 0, so type 4 with no alpha or luminance keeps 0.
		        if(dwTextureType>4)
		        {
			        // The compressed types 13 to 16 are described by their four-character code.
			        ddsHeader.ddpfPixelFormat.dwFlags=(dwTextureType>=13 && dwTextureType<=16) ? ddsHeader.ddpfPixelFormat.DDPF_FOURCC : ddsHeader.ddpfPixelFormat.DDPF_RGB;
			        // For example, type 7 has 8 alpha bits and gets DDPF_RGB | DDPF_ALPHAPIXELS.
			        if(getAlphaBits(dwTextureType)>0)
				        ddsHeader.ddpfPixelFormat.dwFlags |= ddsHeader.ddpfPixelFormat.DDPF_ALPHAPIXELS;
		        }
		        else
		        {
			        // Type 1 has alpha bits but no luminance bits, so it ends with
			        // DDPF_ALPHAPIXELS alone.
			        if(getAlphaBits(dwTextureType)>0)
				        ddsHeader.ddpfPixelFormat.dwFlags |= ddsHeader.ddpfPixelFormat.DDPF_ALPHAPIXELS;
			        if(getLuminosityBits(dwTextureType)>0)
			        {
                        // This assignment replaces the flags set just above, so the alpha bit has
                        // to be set again afterwards.
                        ddsHeader.ddpfPixelFormat.dwFlags = ddsHeader.ddpfPixelFormat.DDPF_LUMPIXELS;
				        // Type 3 ends with DDPF_LUMPIXELS | DDPF_ALPHAPIXELS, 0x20001.
				        if(getAlphaBits(dwTextureType)>0)
					        ddsHeader.ddpfPixelFormat.dwFlags |= ddsHeader.ddpfPixelFormat.DDPF_ALPHAPIXELS;
			        }
		        }

		        // Writes into ddsHeader.ddpfPixelFormat.dwFourCC and returns nothing.
		        getFourCC(dwTextureType);

                ddsHeader.ddpfPixelFormat.dwRGBBitCount = getDepth(dwTextureType);

                if (getLuminosityBits(dwTextureType) > 0)
                {
                    // Luminance takes the low bits: 8 bits give 0xFF, 4 bits give 0x0F.
                    ddsHeader.ddpfPixelFormat.dwRBitMask = ((int)(System.Math.Pow(2, getLuminosityBits(dwTextureType)) - 1));
                    // Red bits are 0 for every luminance type, so alpha is shifted by its own
                    // width. That equals the luminance width for types 2 and 3: type 3 gives 0xFF
                    // << 8 = 0xFF00, and type 2 gives 0x0F << 4 = 0xF0.
                    ddsHeader.ddpfPixelFormat.RGBAlphaBitMask = ((int)(System.Math.Pow(2, getAlphaBits(dwTextureType)) - 1)) << (getRedBits(dwTextureType) + getAlphaBits(dwTextureType));
                }
                else
                {
                    // Red sits above green and blue. For type 10 that is 31 << (5+6) = 0xF800.
                    // Pow(2,0)-1 is 0, so a type with no red bits gets a zero mask.
                    ddsHeader.ddpfPixelFormat.dwRBitMask = ((int)(System.Math.Pow(2, getRedBits(dwTextureType)) - 1)) << (getBlueBits(dwTextureType) + getGreenBits(dwTextureType));
                    // Alpha sits above all colour bits. For type 7, 0xFF << 24 is 0xFF000000,
                    // which is negative as an int; the shift wraps and does not throw.
                    ddsHeader.ddpfPixelFormat.RGBAlphaBitMask = ((int)(System.Math.Pow(2, getAlphaBits(dwTextureType)) - 1)) << (getRedBits(dwTextureType) + getGreenBits(dwTextureType) + getBlueBits(dwTextureType));
                }

                // For type 10 this gives 63 << 5 = 0x7E0. Luminance types have no green or blue
                // bits, so these two masks are 0 for them.
                ddsHeader.ddpfPixelFormat.dwGBitMask = ((int)(System.Math.Pow(2, getGreenBits(dwTextureType)) - 1)) << getBlueBits(dwTextureType);
                ddsHeader.ddpfPixelFormat.dwBBitMask = ((int)(System.Math.Pow(2, getBlueBits(dwTextureType)) - 1));
                        
		        // Types above 4 get TEXTURE|MIPMAP|COMPLEX, 0x401008. Lower types get ALPHAMAP
		        // only when they have alpha bits, for example types 1 to 3.
		        ddsHeader.ddsCaps.dwCaps1 = ddsHeader.DDSCAPS_TEXTURE;
		        if(dwTextureType>4)
			        ddsHeader.ddsCaps.dwCaps1 |= (ddsHeader.DDSCAPS_MIPMAP | ddsHeader.DDSCAPS_COMPLEX );
		        else if(getAlphaBits(dwTextureType)>0)
			        ddsHeader.ddsCaps.dwCaps1 |= ddsHeader.DDSCAPS_ALPHAMAP;

		        ddsHeader.ddsCaps.dwCaps2=0;
	        }
	        else if(dwWithDDS==1)
	        {
		        // The embedded header is read field by field in file order, which stores height
		        // before width.
		        ddsHeader.dwMagic=bfile.ReadInt32();
		        // Reads field by field in file order: 116 bytes in all, running up to and
		        // including dwCaps2.
		        ddsHeader.dwSize=bfile.ReadInt32();
		        ddsHeader.dwFlags=bfile.ReadInt32();
		        ddsHeader.dwHeight=bfile.ReadInt32();
		        ddsHeader.dwWidth=bfile.ReadInt32();
		        ddsHeader.dwPitchOrLinearSize=bfile.ReadInt32();
		        ddsHeader.dwDepth=bfile.ReadInt32();
		        ddsHeader.dwMipMapCount=bfile.ReadInt32();
		        // 44 bytes fill the 11 reserved ints.
		        Buffer.BlockCopy(bfile.ReadBytes(44),0,ddsHeader.dwReserved1, 0, 44);

		        ddsHeader.ddpfPixelFormat.dwSize=bfile.ReadInt32();
		        ddsHeader.ddpfPixelFormat.dwFlags=bfile.ReadInt32();
		        // The four-character code is kept as raw bytes and is not turned into an int.
		        Buffer.BlockCopy(bfile.ReadBytes(4),0,ddsHeader.ddpfPixelFormat.dwFourCC,0,4);
		        ddsHeader.ddpfPixelFormat.dwRGBBitCount=bfile.ReadInt32();
		        ddsHeader.ddpfPixelFormat.dwRBitMask=bfile.ReadInt32();
		        ddsHeader.ddpfPixelFormat.dwGBitMask=bfile.ReadInt32();
		        ddsHeader.ddpfPixelFormat.dwBBitMask=bfile.ReadInt32();
		        ddsHeader.ddpfPixelFormat.RGBAlphaBitMask=bfile.ReadInt32();

		        ddsHeader.ddsCaps.dwCaps1=bfile.ReadInt32();
		        ddsHeader.ddsCaps.dwCaps2=bfile.ReadInt32();
	        }
        }

        /// <summary>
        /// Types 13 to 16 replace the array with a DXT code: 13 and 14 both take DXT1. Every other
        /// type sets only element 0, so bytes 1 to 3 keep what the array already held.
        /// </summary>
        public void getFourCC(long type)
        {
            switch(type)
	        {
	        case 0:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=0;break;
	        case 1:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=0;break;
	        case 2:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=0;break;
	        case 3:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=0;break;
	        case 4:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=27;break;
	        case 5:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=20;break;
	        case 6:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=0;break;
	        case 7:
                ddsHeader.ddpfPixelFormat.dwFourCC[0] = 21; break;
	        case 8:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=0;break;
	        case 9:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=26;break;
	        case 10:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=23;break;
	        case 11:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=29;break;
	        case 12:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=0;break;
	        case 13:
                ddsHeader.ddpfPixelFormat.dwFourCC = new byte[] { (byte)'D', (byte)'X', (byte)'T', (byte)'1' }; break;
	        case 14:
                ddsHeader.ddpfPixelFormat.dwFourCC = new byte[] { (byte)'D', (byte)'X', (byte)'T', (byte)'1' }; break;
	        case 15:
                ddsHeader.ddpfPixelFormat.dwFourCC = new byte[] { (byte)'D', (byte)'X', (byte)'T', (byte)'3' }; break;
	        case 16:
                ddsHeader.ddpfPixelFormat.dwFourCC = new byte[] { (byte)'D', (byte)'X', (byte)'T', (byte)'5' }; break;
            case 17:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=0;break;
	        case 18:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=0;break;
	        case 19:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=0;break;
	        case 20:
		        ddsHeader.ddpfPixelFormat.dwFourCC[0]=0;break;

            default:
                ddsHeader.ddpfPixelFormat.dwFourCC[0] = 0; 
                break;
	        }
        }

        /// <summary>
        /// Uses the same type numbers as FetchHeaders. Types 6 and 17 to 20, and any unlisted
        /// value, give Format.Unknown. Types 13 and 14 both give Dxt1.
        /// </summary>
        public Format getFormat(long type)
        {
            switch(type)
	        {
	        case 0:
		        return Format.L8;
	        case 1:
		        return Format.A8;
	        case 2:
		        return Format.A4L4;
	        case 3:
		        return Format.A8L8;
	        case 4:
		        return Format.R3G3B2;
	        case 5:
		        return Format.R8G8B8;
	        case 6:
		        return Format.Unknown;
	        case 7:
		        return Format.A8R8G8B8;
	        case 8:
		        return Format.A1R5G5B5;
	        case 9:
		        return Format.A4R4G4B4;
	        case 10:
		        return Format.R5G6B5;
	        case 11:
		        return Format.A8R3G3B2;
	        case 12:
		        return Format.X1R5G5B5;
	        case 13:
		        return Format.Dxt1;
	        case 14:
		        return Format.Dxt1;
	        case 15:
		        return Format.Dxt3;
	        case 16:
		        return Format.Dxt5;
	        case 17:
		        return Format.Unknown;
	        case 18:
		        return Format.Unknown;
	        case 19:
		        return Format.Unknown;
	        case 20:
		        return Format.Unknown;
	        default:
		        return Format.Unknown;
	        }
        }

        /// <summary>
        /// Bits per pixel for each type. Types 17 to 20 give the same widths that getZBits gives.
        /// Any unlisted type gives -1, which FetchHeaders passes on into the pitch and the bit
        /// count.
        /// </summary>
        public int getDepth(long type)
        {
            switch(type)
	        {
	        case 0:
		        return 8;
	        case 1:
		        return 8;
	        case 2:
		        return 8;
	        case 3:
		        return 16;
	        case 4:
		        return 8;
	        case 5:
		        return 24;
	        case 6:
		        return 8;
	        case 7:
		        return 32;
	        case 8:
		        return 16;
	        case 9:
		        return 16;
	        case 10:
		        return 16;
	        case 11:
		        return 16;
	        case 12:
		        return 16;
	        case 13:
		        return 24;
	        case 14:
		        return 32;
	        case 15:
		        return 32;
	        case 16:
		        return 32;
	        case 17:
		        return 8;
	        case 18:
		        return 16;
	        case 19:
		        return 24;
	        case 20:
		        return 32;
	        default:
		        return -1;
	        }
        }

        /// <summary>
        /// Only the types listed here have alpha bits; every other type gives 0, which turns off
        /// the alpha flag and the alpha mask.
        /// </summary>
        public int getAlphaBits(long type)
        {
	        switch(type)
	        {
	        case 1:
		        return 8;
	        case 2:
		        return 4;
	        case 3:
		        return 8;
	        case 7:
		        return 8;
	        case 8:
		        return 1;
	        case 9:
		        return 4;
	        case 12:
		        return 3;
	        case 14:
		        return 8;
	        case 15:
		        return 8;
	        case 16:
		        return 8;
	        default:
		        return 0;
	        }
        }

        /// <summary>
        /// The red, green and blue tables list the same ten types. Only type 10 differs between
        /// channels, with six green bits.
        /// </summary>
        public int getRedBits(long type)
        {
	        switch(type)
	        {
	        case 5:
		        return 8;
	        case 7:
		        return 8;
	        case 8:
		        return 5;
	        case 9:
		        return 4;
	        case 10:
		        return 5;
	        case 12:
		        return 5;
	        case 13:
		        return 8;
	        case 14:
		        return 8;
	        case 15:
		        return 8;
	        case 16:
		        return 8;
	        default:
		        return 0;
	        }
        }

        public int getGreenBits(long type)
        {
	        switch(type)
	        {
	        case 5:
		        return 8;
	        case 7:
		        return 8;
	        case 8:
		        return 5;
	        case 9:
		        return 4;
	        case 10:
		        return 6;
	        case 12:
		        return 5;
	        case 13:
		        return 8;
	        case 14:
		        return 8;
	        case 15:
		        return 8;
	        case 16:
		        return 8;
	        default:
		        return 0;
	        }
        }

        public int getBlueBits(long type)
        {
	        switch(type)
	        {
	        case 5:
		        return 8;
	        case 7:
		        return 8;
	        case 8:
		        return 5;
	        case 9:
		        return 4;
	        case 10:
		        return 5;
	        case 12:
		        return 5;
	        case 13:
		        return 8;
	        case 14:
		        return 8;
	        case 15:
		        return 8;
	        case 16:
		        return 8;
	        default:
		        return 0;
	        }
        }

        /// <summary>
        /// Only types 0, 2 and 3 are luminance types. These are the types that take the luminance
        /// branch of the mask code.
        /// </summary>
        public int getLuminosityBits(long type)
        {
	        switch(type)
	        {
	        case 0:
		        return 8;
	        case 2:
		        return 4;
	        case 3:
		        return 8;
	        default:
		        return 0;
	        }
        }

        /// <summary>
        /// Gives a bit width only for types 17 to 20 and 0 for all others.
        /// </summary>
        public int getZBits(long type)
        {
	        switch(type)
	        {
	        case 17:
		        return 8;
	        case 18:
		        return 16;
	        case 19:
		        return 24;
	        case 20:
		        return 32;
	        default:
		        return 0;
	        }
        }

        /// <summary>
        /// Offset of one mip level's data, counted from the start of the header.
        /// </summary>
        public int getOffset(long mipLevel)
        {
	        int offset = 0;
	        // The base is 128 with no embedded DDS header and 256 with one.
	        offset=128*(dwWithDDS+1);
	        // Adds the sizes of every level after mipLevel up to dwMipMapCount-1. For example,
	        // with count 3 and mipLevel 0, the offset is 128 + size[1] + size[2] + 4. A count of 0
	        // or 1 adds nothing, so the result is 132 when dwWithDDS is 0.
	        for(int level=(int)mipLevel+1;level<dwMipMapCount;level++)
	        {
		        offset=offset+dwMipMapSize[level];
	        }
	        // The extra 4 bytes are added to every level's offset.
	        return offset+4;
        }
    }
    //-----------------------------------------------------------------
}

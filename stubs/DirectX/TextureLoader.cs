// Stand-in for the texture loader of Managed DirectX (Direct3DX), which no registry serves and
// which runs only on Windows. It does the loader's work for the viewer: it decodes the top level
// of a DDS image (DXT1, DXT3 and DXT5 through the package Pfim, other formats through the
// header's bit count and masks) and saves a texture as TGA, DDS, PNG, JPG or BMP.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.DirectX.Direct3D
{
    /// <summary>
    /// Decodes the top level of a DDS stream into the top-down BGRA rows that Texture holds, and
    /// writes such a texture as TGA, DDS, PNG, JPG or BMP through Write. Unlike Direct3DX,
    /// FromStream accepts only DDS input, ignores its device argument and keeps one level, where
    /// Direct3DX also reads BMP, PNG, JPG and TGA and builds a mip chain.
    /// </summary>
    public struct SurfaceDescription
    {
        public int Width;
        public int Height;
    }

    /// <summary>
    /// A texture of one level, its pixels held as 32-bit BGRA rows from the top down.
    /// </summary>
    public class Texture
    {
        internal int width;
        internal int height;
        internal byte[] bgra;

        /// <summary>
        /// The level argument is ignored, so every level reports the top size; in Managed DirectX
        /// each level of the mip chain reports its own, smaller size.
        /// </summary>
        public SurfaceDescription GetLevelDescription(int level)
        {
            SurfaceDescription description = new SurfaceDescription();
            description.Width = width;
            description.Height = height;
            return description;
        }
    }

    public sealed class TextureLoader
    {
        const int DDPF_ALPHAPIXELS = 0x1;
        const int DDPF_ALPHA = 0x2;
        const int DDPF_FOURCC = 0x4;
        const int DDPF_RGB = 0x40;
        const int DDPF_LUMINANCE = 0x20000;

        /// <summary>
        /// Reads a DDS image (the 128-byte header, then the pixels of its top level) into a texture.
        /// </summary>
        public static Texture FromStream(Device device, Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            byte[] header = reader.ReadBytes(128);
            if (header.Length < 128 || BitConverter.ToInt32(header, 0) != 0x20534444)
                throw new InvalidDataException("The stream does not hold a DDS image.");
            Texture texture = new Texture();
            texture.height = BitConverter.ToInt32(header, 12);
            texture.width = BitConverter.ToInt32(header, 16);
            if (texture.width <= 0 || texture.height <= 0)
                throw new InvalidDataException("The DDS image has no size.");
            texture.bgra = new byte[texture.width * texture.height * 4];
            int flags = BitConverter.ToInt32(header, 80);
            int bitCount = BitConverter.ToInt32(header, 88);
            long available = stream.Length - 128;

            if ((flags & DDPF_FOURCC) != 0)
            {
                string fourCC = Encoding.ASCII.GetString(header, 84, 4);
                int blockSize = fourCC == "DXT1" ? 8 : (fourCC == "DXT3" || fourCC == "DXT5" ? 16 : 0);
                if (blockSize == 0)
                    throw new InvalidDataException("FourCC " + fourCC + " is not supported.");
                if (available < (long)Math.Max(1, (texture.width + 3) / 4) * Math.Max(1, (texture.height + 3) / 4) * blockSize)
                    throw new InvalidDataException("The data is too short for the top level.");
                // Pfim decodes as many levels as the header counts, and none where it counts 0, as a
                // header without DDSD_MIPMAPCOUNT may: it is handed the top level alone.
                BitConverter.GetBytes(1).CopyTo(header, 28);
                MemoryStream top = new MemoryStream();
                top.Write(header, 0, 128);
                stream.CopyTo(top);
                top.Seek(0, SeekOrigin.Begin);
                using (Pfim.Dds image = Pfim.Dds.Create(top, new Pfim.PfimConfig()))
                {
                    int bytesPerPixel = image.BitsPerPixel / 8;
                    for (int y = 0; y < texture.height; y++)
                        for (int x = 0; x < texture.width; x++)
                        {
                            int from = y * image.Stride + x * bytesPerPixel, to = (y * texture.width + x) * 4;
                            Array.Copy(image.Data, from, texture.bgra, to, 3);
                            texture.bgra[to + 3] = bytesPerPixel == 4 ? image.Data[from + 3] : (byte)255;
                        }
                }
                return texture;
            }

            if (bitCount != 8 && bitCount != 16 && bitCount != 24 && bitCount != 32)
                throw new InvalidDataException("A pixel size of " + bitCount + " bits is not supported.");
            if ((flags & (DDPF_RGB | DDPF_LUMINANCE | DDPF_ALPHAPIXELS | DDPF_ALPHA)) == 0)
                throw new InvalidDataException("The pixel format is not supported.");
            int size = bitCount / 8;
            byte[] data = reader.ReadBytes(texture.width * texture.height * size);
            if (data.Length < texture.width * texture.height * size)
                throw new InvalidDataException("The data is too short for the top level.");
            uint redMask = BitConverter.ToUInt32(header, 92);
            uint greenMask = BitConverter.ToUInt32(header, 96);
            uint blueMask = BitConverter.ToUInt32(header, 100);
            uint alphaMask = BitConverter.ToUInt32(header, 104);
            for (int i = 0; i < texture.width * texture.height; i++)
            {
                uint pixel = 0;
                for (int b = 0; b < size; b++)
                    pixel |= (uint)data[i * size + b] << (8 * b);
                byte red = 0, green = 0, blue = 0, alpha = 255;
                if ((flags & DDPF_LUMINANCE) != 0)
                    red = green = blue = Channel(pixel, redMask);
                else if ((flags & DDPF_RGB) != 0)
                {
                    red = Channel(pixel, redMask);
                    green = Channel(pixel, greenMask);
                    blue = Channel(pixel, blueMask);
                }
                if ((flags & (DDPF_ALPHAPIXELS | DDPF_ALPHA)) != 0)
                    alpha = Channel(pixel, alphaMask);
                texture.bgra[i * 4] = blue;
                texture.bgra[i * 4 + 1] = green;
                texture.bgra[i * 4 + 2] = red;
                texture.bgra[i * 4 + 3] = alpha;
            }
            return texture;
        }

        /// <summary>
        /// Scales the bits that the mask selects to 0..255; an empty mask gives 0.
        /// </summary>
        static byte Channel(uint pixel, uint mask)
        {
            if (mask == 0) return 0;
            int shift = 0;
            while (((mask >> shift) & 1) == 0) shift++;
            return (byte)(((pixel & mask) >> shift) * 255 / (mask >> shift));
        }

        public static void Save(string destFile, ImageFileFormat destFormat, Texture srcTexture)
        {
            using (FileStream file = new FileStream(destFile, FileMode.Create))
                Write(file, destFormat, srcTexture);
        }

        public static Stream SaveToStream(ImageFileFormat destFormat, Texture srcTexture)
        {
            MemoryStream stream = new MemoryStream();
            Write(stream, destFormat, srcTexture);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// PNG, JPG and BMP are written through System.Drawing; TGA and DDS as uncompressed 32-bit
        /// images whose rows run from the top down.
        /// </summary>
        static void Write(Stream stream, ImageFileFormat format, Texture texture)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            switch (format)
            {
                case ImageFileFormat.Tga:
                    writer.Write(new byte[] { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
                    writer.Write((short)texture.width);
                    writer.Write((short)texture.height);
                    writer.Write(new byte[] { 32, 0x28 });
                    writer.Write(texture.bgra);
                    break;
                case ImageFileFormat.Dds:
                    writer.Write(0x20534444);
                    writer.Write(124);
                    writer.Write(0x100F);
                    writer.Write(texture.height);
                    writer.Write(texture.width);
                    writer.Write(texture.width * 4);
                    writer.Write(new byte[52]);
                    writer.Write(32);
                    writer.Write(DDPF_RGB | DDPF_ALPHAPIXELS);
                    writer.Write(0);
                    writer.Write(32);
                    writer.Write(0x00FF0000);
                    writer.Write(0x0000FF00);
                    writer.Write(0x000000FF);
                    writer.Write(unchecked((int)0xFF000000));
                    writer.Write(0x1000);
                    writer.Write(new byte[16]);
                    writer.Write(texture.bgra);
                    break;
                default:
                    using (Bitmap bitmap = new Bitmap(texture.width, texture.height, PixelFormat.Format32bppArgb))
                    {
                        BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, texture.width, texture.height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                        for (int y = 0; y < texture.height; y++)
                            Marshal.Copy(texture.bgra, y * texture.width * 4, new IntPtr(bits.Scan0.ToInt64() + (long)y * bits.Stride), texture.width * 4);
                        bitmap.UnlockBits(bits);
                        bitmap.Save(stream, format == ImageFileFormat.Png ? ImageFormat.Png : format == ImageFileFormat.Jpg ? ImageFormat.Jpeg : ImageFormat.Bmp);
                    }
                    break;
            }
            writer.Flush();
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace AghView.Tests
{
    /// <summary>
    /// Builds .agh files, and writes a game folder of them once, with the registry key that the
    /// viewer reads pointing at it.
    /// </summary>
    static class TestGame
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "aghview-tests-" + Process.GetCurrentProcess().Id);
        public static readonly string Game = Path.Combine(Root, "game");
        public static readonly string OtherGame = Path.Combine(Root, "other-game");

        // Named as the viewer names it: Mono keeps a key opened under another spelling after a delete.
        public const string Key = @"Software\ArtifactEntertainment\Horizons\";
        public const uint Red = 0xFFFF0000, Green = 0xFF00FF00, Blue = 0xFF0000FF, White = 0xFFFFFFFF;

        static TestGame()
        {
            // Mono keeps HKEY_LOCAL_MACHINE in this folder; it is read when the registry is first used.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
                key.SetValue("", Game);
            string textures = Path.Combine(Game, "resources", "textures_agh");
            Directory.CreateDirectory(Path.Combine(textures, "colors", "shades"));
            Directory.CreateDirectory(Path.Combine(textures, "embedded"));
            Directory.CreateDirectory(Path.Combine(textures, "damaged"));
            Directory.CreateDirectory(Path.Combine(OtherGame, "resources", "textures_agh", "other"));
            // 2x2 A8R8G8B8, red and green over blue and white; its second level is one black pixel.
            File.WriteAllBytes(Path.Combine(textures, "colors", "quad.agh"), Bytes(7, 2, 2, null, Pixels(Red, Green, Blue, White), Pixels(0)));
            // 4x2 R5G6B5, all red.
            File.WriteAllBytes(Path.Combine(textures, "colors", "plain.agh"), Bytes(10, 4, 2, null, new byte[] { 0, 0xF8, 0, 0xF8, 0, 0xF8, 0, 0xF8, 0, 0xF8, 0, 0xF8, 0, 0xF8, 0, 0xF8 }));
            // 8x4 DXT1 with its own DDS header: two blocks, all red.
            File.WriteAllBytes(Path.Combine(textures, "embedded", "dxt.agh"), Bytes(13, 8, 4, Dds(8, 4, 0x4, "DXT1", 0, 0, 0, 0, 0), new byte[] { 0, 0xF8, 0, 0, 0, 0, 0, 0, 0, 0xF8, 0, 0, 0, 0, 0, 0 }));
            // Its size table holds 4 pixels where the header says 64x64.
            File.WriteAllBytes(Path.Combine(textures, "damaged", "short.agh"), Bytes(7, 64, 64, null, Pixels(Red, Green, Blue, White)));
        }

        /// <summary>
        /// 32-bit pixels as the file stores them: little-endian ARGB.
        /// </summary>
        public static byte[] Pixels(params uint[] argb)
        {
            byte[] bytes = new byte[argb.Length * 4];
            for (int i = 0; i < argb.Length; i++)
                BitConverter.GetBytes(argb[i]).CopyTo(bytes, i * 4);
            return bytes;
        }

        /// <summary>
        /// An .agh file: the 128-byte header, the embedded DDS header if one is given, then the
        /// levels smallest first, each stored between two 4-byte pads that its size counts.
        /// </summary>
        public static byte[] Bytes(int type, int width, int height, byte[] dds, params byte[][] levels)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(0);
            writer.Write(type);
            writer.Write(width);
            writer.Write(height);
            writer.Write(levels.Length);
            writer.Write(0);
            for (int i = 0; i < 16; i++)
                writer.Write(i < levels.Length ? levels[i].Length + 8 : 0);
            writer.Write(dds == null ? 0 : 1);
            writer.Write(new byte[36]);
            if (dds != null) writer.Write(dds);
            for (int i = levels.Length - 1; i >= 0; i--)
            {
                writer.Write(new byte[4]);
                writer.Write(levels[i]);
                writer.Write(new byte[4]);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// A 128-byte DDS header, height stored before width.
        /// </summary>
        public static byte[] Dds(int width, int height, int pixelFlags, string fourCC, int bitCount, int red, int green, int blue, int alpha)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(0x20534444);
            writer.Write(124);
            writer.Write(0x1007);
            writer.Write(height);
            writer.Write(width);
            writer.Write(new byte[56]);
            writer.Write(32);
            writer.Write(pixelFlags);
            writer.Write(System.Text.Encoding.ASCII.GetBytes(fourCC));
            writer.Write(bitCount);
            writer.Write(red);
            writer.Write(green);
            writer.Write(blue);
            writer.Write(alpha);
            writer.Write(0x1000);
            writer.Write(new byte[16]);
            return stream.ToArray();
        }
    }
}

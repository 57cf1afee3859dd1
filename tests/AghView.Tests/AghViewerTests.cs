/*
 * Drives the viewer as a user would, through the Viewer helper's form, tree, file list, picture
 * and menus. It runs against the game folder and registry key that TestGame writes on first use.
 * Each test object makes a fresh output folder and makes it the current directory, so files saved
 * by relative name land there. Dispose closes the viewer and restores the previous folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AghView.Tests
{
    /// <summary>
    /// One test a job of the viewer, driven as a user would, each in a fresh working folder.
    /// </summary>
    public class AghViewerTests : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can restore the current directory; the directory belongs to the process,
        /// so without this the next test would start inside this test's output folder.
        /// </summary>
        readonly string previousFolder = Environment.CurrentDirectory;
        /// <summary>
        /// xUnit builds one object per test and the Guid gives each its own folder, so the
        /// Directory.GetFiles check sees only that test's files. Reading TestGame.Root also runs
        /// TestGame's static constructor, which writes the game and the key before the first Viewer
        /// exists.
        /// </summary>
        readonly string output = Path.Combine(TestGame.Root, "out-" + Guid.NewGuid().ToString("N"));
        readonly Viewer viewer;

        public AghViewerTests()
        {
            Directory.CreateDirectory(output);
            // Set before the Viewer is built, so files saved by relative name, such as
            // "quad.agh.Tga", land in this folder.
            Environment.CurrentDirectory = output;
            viewer = new Viewer();
        }

        public void Dispose()
        {
            viewer.Dispose();
            Environment.CurrentDirectory = previousFolder;
        }

        /// <summary>
        /// The names are sorted, so the checks do not depend on the order in which the tree adds
        /// its nodes.
        /// </summary>
        static string[] Texts(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().Select(node => node.Text).OrderBy(text => text).ToArray();
        }

        /// <summary>
        /// Single throws if no row, or more than one row, carries the name; the first text is the
        /// file name, then one text for each column.
        /// </summary>
        static string[] Row(ListView list, string name)
        {
            ListViewItem item = list.Items.Cast<ListViewItem>().Single(i => i.Text == name);
            return item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text).ToArray();
        }

        [Fact]
        public void StartShowsTheGameFoldersInTheTree()
        {
            Assert.True(viewer.Form.Visible);
            Assert.Equal(new[] { "colors", "damaged", "embedded" }, Texts(viewer.Tree.Nodes));
        }

        [Fact]
        public void WithoutTheGameKeyThePlaceholderRowsDoNothing()
        {
            // The shared viewer is closed before the key goes. The finally block writes the key
            // back with the game path, so the tests that run after this one still find it.
            viewer.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(TestGame.Key);
            try
            {
                using (Viewer keyless = new Viewer())
                {
                    Assert.Empty(keyless.Tree.Nodes);
                    // Even with no game key, the test relies on the list holding a row with this
                    // name. Double-clicking it and choosing menuItem4 must neither show an image
                    // nor write any file.
                    keyless.SelectFiles("very_very_long_file_name_can_go_here.agh");
                    Viewer.Raise(keyless.Files, "OnDoubleClick");
                    keyless.Menu("menuItem4").PerformClick();
                    Assert.Null(keyless.Picture.Image);
                    Assert.Empty(Directory.GetFiles(output));
                }
            }
            finally
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(TestGame.Key))
                    key.SetValue("", TestGame.Game);
            }
        }

        [Fact]
        public void ExpandingAFolderListsItsSubfolders()
        {
            TreeNode colors = viewer.Tree.Nodes.Cast<TreeNode>().Single(node => node.Text == "colors");
            // The child nodes appear only after the folder is expanded; "shades" is the one
            // subfolder TestGame creates under colors.
            colors.Expand();
            Assert.Equal(new[] { "shades" }, Texts(colors.Nodes));
        }

        [Fact]
        public void SelectingAFolderListsItsTexturesWithZeroBitsBlank()
        {
            viewer.SelectFolder("colors");
            Assert.Equal(2, viewer.Files.Items.Count);
            // The columns are the name, width, height, level count, depth, FourCC, then the red,
            // green, blue and alpha bits; a count of zero shows as "", so R5G6B5 plain.agh reads
            // 5, 6, 5 and a blank alpha column.
            Assert.Equal(new[] { "quad.agh", "2", "2", "2", "32bpp", "", "8", "8", "8", "8", "", "" }, Row(viewer.Files, "quad.agh"));
            Assert.Equal(new[] { "plain.agh", "4", "2", "1", "16bpp", "", "5", "6", "5", "", "", "" }, Row(viewer.Files, "plain.agh"));
            viewer.SelectFolder("embedded");
            // dxt.agh shows 8 bits for each colour and 24bpp although the DDS header embedded in
            // it holds zero masks and a zero bit count, so these columns do not come from that
            // header.
            Assert.Equal(new[] { "dxt.agh", "8", "4", "1", "24bpp", "DXT1", "8", "8", "8", "", "", "" }, Row(viewer.Files, "dxt.agh"));
        }

        [Fact]
        public void SelectingAFileShowsItsTopLevelFlippedAndFillsTheStatusBar()
        {
            viewer.SelectFolder("colors");
            viewer.SelectFiles("quad.agh");
            Assert.Equal(new Size(2, 2), viewer.Picture.Image.Size);
            // quad.agh stores red and green in its first row and blue and white in its second;
            // blue at (0,0) and green at (1,1) show that the preview is flipped top to bottom.
            Assert.Equal(Color.FromArgb(unchecked((int)TestGame.Blue)), viewer.Pixel(0, 0));
            Assert.Equal(Color.FromArgb(unchecked((int)TestGame.Green)), viewer.Pixel(1, 1));
            Assert.EndsWith(@"\resources\textures_agh\colors\quad.agh", viewer.Status("statusBarFile"));
            Assert.Equal("2x2", viewer.Status("statusBarDim"));
            Assert.Equal("32", viewer.Status("statusBarDepth"));
            Assert.Equal("X", viewer.Status("statusBarAlpha"));
            Assert.Equal("2", viewer.Status("statusBarMipMaps"));

            viewer.Picture.Refresh();
            // menuItem11 starts checked; clicking it clears the check and the preview shows red at
            // (0,0), the file's first stored row, no longer flipped.
            viewer.Menu("menuItem11").PerformClick();
            Assert.False(viewer.Menu("menuItem11").Checked);
            Assert.Equal(Color.FromArgb(unchecked((int)TestGame.Red)), viewer.Pixel(0, 0));
        }

        [Fact]
        public void SelectingATextureWithItsOwnDdsHeaderShowsItsTopLevelAtTheOuterSize()
        {
            viewer.SelectFolder("embedded");
            viewer.SelectFiles("dxt.agh");
            Assert.Equal(new Size(8, 4), viewer.Picture.Image.Size);
            // The two DXT1 blocks cover 4x4 pixels each and their colour bytes select red, so
            // (7,3), in the second block, is opaque red at the 8x4 size given by the .agh header.
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), viewer.Pixel(7, 3));
        }

        [Fact]
        public void FitAndTileTurnEachOtherOffAndTheLayoutFollowsThePanel()
        {
            viewer.SelectFolder("colors");
            viewer.SelectFiles("quad.agh");
            Assert.Equal(new Size(2, 2), viewer.Picture.Size);

            viewer.Menu("menuItem8").PerformClick();
            viewer.Form.Height += 100;
            // DoEvents lets the resize handlers run before the sizes are read.
            Application.DoEvents();
            // The fitted 2x2 image becomes a square as tall as the panel less 4 pixels, centred
            // across the panel's width.
            int side = viewer.ImagePanel.Height - 4;
            Assert.Equal(new Size(side, side), viewer.Picture.Size);
            Assert.Equal((viewer.ImagePanel.Width - side) / 2, viewer.Picture.Left);

            // Tile clears Fit, returns the image to its own 2x2 size and shows pictureBox5, which
            // shares the same Image, just to the right of the picture.
            viewer.Menu("menuItem19").PerformClick();
            Assert.False(viewer.Menu("menuItem8").Checked);
            Assert.True(viewer.Menu("menuItem19").Checked);
            Assert.Equal(new Size(2, 2), viewer.Picture.Size);
            PictureBox right = viewer.Get<PictureBox>("pictureBox5");
            Assert.True(right.Visible);
            Assert.Same(viewer.Picture.Image, right.Image);
            Assert.Equal(new Rectangle(viewer.Picture.Right, viewer.Picture.Top, 2, 2), right.Bounds);

            // Turning Fit back on clears Tile and hides the tiled copy again.
            viewer.Menu("menuItem8").PerformClick();
            Assert.False(viewer.Menu("menuItem19").Checked);
            Assert.False(right.Visible);
        }

        [Fact]
        public void DefaultConversionFormatChecksOneFormatAndSaveSelectedUsesIt()
        {
            MenuItem[] formats = viewer.Menu("menuItem12").MenuItems.Cast<MenuItem>().ToArray();
            Assert.Equal(new[] { "&Tga", "&Dds", "&Png", "&Jpg", "&Bmp" }, formats.Select(item => item.Text));
            foreach (MenuItem format in formats)
            {
                // Each click leaves exactly one format checked; the loop ends on Bmp, which is why
                // the save below is expected as "quad.agh.Bmp".
                format.PerformClick();
                Assert.Equal(new[] { format }, formats.Where(item => item.Checked));
            }
            viewer.SelectFolder("colors");
            viewer.SelectFiles("quad.agh");
            // The saved file is named after the texture plus "." and the format's menu text
            // without "&".
            viewer.Menu("menuItem4").PerformClick();
            using (Image saved = Image.FromFile("quad.agh.Bmp"))
                Assert.Equal(new Size(2, 2), saved.Size);
            // The flipped preview stays as it was.
            Assert.Equal(Color.FromArgb(unchecked((int)TestGame.Blue)), viewer.Pixel(0, 0));
        }

        [Fact]
        public void DoubleClickSavesThePreviewInTheDefaultFormat()
        {
            viewer.SelectFolder("colors");
            viewer.SelectFiles("quad.agh");
            // A double-click saves in the default format, Tga, as the file name shows.
            Viewer.Raise(viewer.Files, "OnDoubleClick");
            byte[] tga = File.ReadAllBytes("quad.agh.Tga");
            // After the 12 leading header bytes come the width 2 and height 2 as little-endian
            // shorts, then 32 bits a pixel.
            Assert.Equal(new byte[] { 2, 0, 2, 0, 32 }, tga.Skip(12).Take(5));
            // The pixels after the 18-byte header are the file's rows in stored order, red, green,
            // blue, white, not the flipped preview; the bytes of little-endian ARGB are also the
            // BGRA order that TGA uses.
            Assert.Equal(TestGame.Pixels(TestGame.Red, TestGame.Green, TestGame.Blue, TestGame.White), tga.Skip(18));
        }

        [Fact]
        public void SaveSelectedAsSavesEverySelectedFileInTheFormatAsked()
        {
            viewer.SelectFolder("colors");
            viewer.SelectFiles("quad.agh", "plain.agh");
            // Each item of menuItem5 saves both selected files at once, with the item's text
            // without "&" as the extension.
            foreach (MenuItem format in viewer.Menu("menuItem5").MenuItems)
            {
                format.PerformClick();
                string extension = format.Text.TrimStart('&');
                Assert.True(File.Exists("quad.agh." + extension), extension);
                Assert.True(File.Exists("plain.agh." + extension), extension);
            }
            using (Bitmap quad = new Bitmap("quad.agh.Png"))
            using (Bitmap plain = new Bitmap("plain.agh.Png"))
            {
                // The PNG keeps the stored row order (red at (0,0), white at (1,1)), and
                // plain.agh's 0xF800 pixels widen to full red across its 4x2 size.
                Assert.Equal(Color.FromArgb(unchecked((int)TestGame.Red)), quad.GetPixel(0, 0));
                Assert.Equal(Color.FromArgb(unchecked((int)TestGame.White)), quad.GetPixel(1, 1));
                Assert.Equal(new Size(4, 2), plain.Size);
                Assert.Equal(Color.FromArgb(unchecked((int)TestGame.Red)), plain.GetPixel(3, 1));
            }
            // The layout still follows the focused quad.agh, not the last file saved.
            viewer.Form.Height += 100;
            Application.DoEvents();
            Assert.Equal(new Size(2, 2), viewer.Picture.Size);
        }

        [Fact]
        public void ChangeRootBuildsTheTreeFromTheChosenFolderAloneAndCancelKeepsIt()
        {
            viewer.SelectFolder("colors");
            // AnswerDialogs runs the click and answers the folder dialog it opens; the other game
            // holds only "other", and the file list empties along with the old tree.
            Viewer.AnswerDialogs(() => viewer.Menu("menuItem2").PerformClick(), open => Viewer.ChooseFolder(open, TestGame.OtherGame));
            Assert.Equal(new[] { "other" }, Texts(viewer.Tree.Nodes));
            Assert.Empty(viewer.Files.Items);
            // Cancelling keeps both the form and the tree as they were.
            Viewer.AnswerDialogs(() => viewer.Menu("menuItem2").PerformClick(), open => ((Button)open.CancelButton).PerformClick());
            Assert.True(viewer.Form.Created);
            Assert.Equal(new[] { "other" }, Texts(viewer.Tree.Nodes));
        }

        [Fact]
        public void AboutShowsAndHidesItsPanel()
        {
            Panel about = viewer.Get<Panel>("AboutBox");
            viewer.Menu("menuAbout").PerformClick();
            Assert.True(about.Visible);
            viewer.Menu("menuAbout").PerformClick();
            Assert.False(about.Visible);
            viewer.Menu("menuAbout").PerformClick();
            // Raise calls the control's protected OnClick by name; a click on pictureBox1 hides
            // the panel just as the menu does.
            Viewer.Raise(viewer.Get<PictureBox>("pictureBox1"), "OnClick");
            Assert.False(about.Visible);
        }

        [Fact]
        public void ExitClosesTheProgram()
        {
            viewer.Menu("menuItem3").PerformClick();
            Assert.False(viewer.Form.Created);
        }

        [Fact]
        public void ADamagedTextureEndsInTheViewersMessageNotACrash()
        {
            viewer.SelectFolder("damaged");
            string message = null;
            // The message is read from the open dialog's non-public field "msgbox_text".
            // short.agh's header claims 64x64, which needs 16384 bytes of pixels, but the file
            // holds 16, so loading fails with the short-data message and the viewer shows it
            // instead of closing.
            Viewer.AnswerDialogs(() => viewer.SelectFiles("short.agh"), open => message = (string)open.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(open));
            Assert.StartsWith("The data is too short for the top level.", message);
            Assert.True(viewer.Form.Created);
        }
    }
}

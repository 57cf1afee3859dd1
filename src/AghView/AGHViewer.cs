/*
 * Browses folders of .agh texture files under a game install's resources\textures_agh directory,
 * lists each file's header data, and previews the focused file through Direct3D. The folder tree
 * fills lazily: PopulateTree adds one level with placeholder children, BeforeExpand replaces a
 * placeholder with real subfolders, and AfterSelect fills the list through PopulateList. When the
 * focused list item changes, filesView_IndexChanged reads the AGH headers, builds a DDS stream in
 * memory from one mip level, loads it as a Direct3D texture into currentImage and turns it into a
 * PNG bitmap for the picture box. ImagePanel_SizeChanged then sizes and centres that picture, and
 * also places four neighbour copies when tiling is on. Main must get a device from
 * InitializeGraphics before any texture can be loaded.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Win32;
using Headers;

namespace AghView {
/// <summary>
/// Main window of the texture viewer.
/// </summary>
public class AGHViewer : System.Windows.Forms.Form {
	private Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured[] quad = new Microsoft.DirectX.Direct3D.CustomVertex.PositionTextured[4];
	private System.Windows.Forms.MenuItem menuItem1;
	private System.ComponentModel.IContainer components;
	private System.Windows.Forms.Splitter splitter3;
	private System.Windows.Forms.TreeView textureFolderTree;
	private System.Windows.Forms.MainMenu mainMenu;
	private System.Windows.Forms.MenuItem menuOptions;
	private System.Windows.Forms.MenuItem menuAbout;
	private Microsoft.DirectX.Direct3D.PresentParameters presentParams = new Microsoft.DirectX.Direct3D.PresentParameters();
	/// <summary>
	/// Created by InitializeGraphics on the picture box's window; every TextureLoader.FromStream
	/// call in this class needs it. Nothing renders to it here, since pictureBox_OnPaint is empty.
	/// </summary>
	private Microsoft.DirectX.Direct3D.Device D3Device = null;
	private System.Windows.Forms.ListView filesView;
	private System.Windows.Forms.ColumnHeader columnName;
	private System.Windows.Forms.ColumnHeader columnDDS;
	private System.Windows.Forms.ColumnHeader columnMips;
	private System.Windows.Forms.ToolTip toolTips;
	/// <summary>
	/// Texture decoded last by filesView_IndexChanged. ImagePanel_SizeChanged reads its level-0
	/// size whenever pictureBox holds an image, so it must be set before any bitmap is shown.
	/// </summary>
	private Microsoft.DirectX.Direct3D.Texture currentImage = null;
	/// <summary>
	/// Install root. Every folder path is built as HZPath + \resources\textures_agh\ + the tree
	/// node's FullPath.
	/// </summary>
	private string HZPath;
	private System.Windows.Forms.Splitter splitter1;
	private System.Windows.Forms.StatusBarPanel statusBarFile;
	private System.Windows.Forms.StatusBarPanel statusBarDim;
	private System.Windows.Forms.StatusBarPanel statusBarDepth;
	private System.Windows.Forms.StatusBarPanel statusBarDDS;
	private System.Windows.Forms.StatusBarPanel statusBarAlpha;
	private System.Windows.Forms.StatusBarPanel statusBarMipMaps;
	private System.Windows.Forms.StatusBarPanel statusBarTintSelect;
	private System.Windows.Forms.StatusBar statusBar;
	private System.Windows.Forms.PictureBox pictureBox;
	private System.Windows.Forms.ColumnHeader columnAlphaBits;
	private System.Windows.Forms.ColumnHeader columnLuminosityBits;
	private System.Windows.Forms.ColumnHeader columnRedBits;
	private System.Windows.Forms.ColumnHeader columnGreenBits;
	private System.Windows.Forms.ColumnHeader columnBlueBits;
	private System.Windows.Forms.ColumnHeader columnZBits;
	private System.Windows.Forms.ColumnHeader columnWidth;
	private System.Windows.Forms.ColumnHeader columnDepth;
	private System.Windows.Forms.ColumnHeader columnHeight;
	private System.Windows.Forms.MenuItem menuItem2;
	private System.Windows.Forms.MenuItem menuItem3;
	private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
	private System.Windows.Forms.ContextMenu filesMenu;
	private System.Windows.Forms.MenuItem menuItem4;
	private System.Windows.Forms.MenuItem menuItem5;
	private System.Windows.Forms.MenuItem menuItem6;
	private System.Windows.Forms.MenuItem menuItem9;
	private System.Windows.Forms.MenuItem menuItem10;
	private System.Windows.Forms.MenuItem menuItem7;
	private System.Windows.Forms.Panel AboutBox;
	private System.Windows.Forms.Label label1;
	private System.Windows.Forms.PictureBox pictureBox1;
	private System.Windows.Forms.Panel ImagePanel;
	private System.Windows.Forms.MenuItem menuItem8;
	private System.Windows.Forms.MenuItem menuItem11;
	private System.Windows.Forms.MenuItem menuItem12;
	private System.Windows.Forms.MenuItem menuItem13;
	private System.Windows.Forms.MenuItem menuItem14;
	private System.Windows.Forms.MenuItem menuItem15;
	private System.Windows.Forms.MenuItem menuItem16;
	private System.Windows.Forms.MenuItem menuItem17;
	private Microsoft.Win32.RegistryKey HZKey;
	private System.Windows.Forms.MenuItem menuItem18;
	private System.Windows.Forms.MenuItem menuItem19;
	private System.Windows.Forms.MenuItem menuItem20;
	private System.Windows.Forms.MenuItem menuItem21;
	/// <summary>
	/// Index into dwMipMapSize and getOffset for the preview and for saving. The constructor sets
	/// it to 0, and nothing in this class changes it.
	/// </summary>
	private long MipLevel;
	private System.Windows.Forms.PictureBox pictureBox2;
	private System.Windows.Forms.PictureBox pictureBox3;
	private System.Windows.Forms.PictureBox pictureBox4;
	private System.Windows.Forms.PictureBox pictureBox5;
	/// <summary>
	/// Format used by double-click saves and Save Selected. It starts as Tga to match menuItem13,
	/// which starts checked.
	/// </summary>
	private ImageFileFormat defaultFormat = ImageFileFormat.Tga;
		private AGHViewer() {			
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.MipLevel=0;
			// The install folder is read from the default value of a registry key under HKLM. The
			// second key is tried only when the first is missing.
			this.HZKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\ArtifactEntertainment\Horizons\");
			if (this.HZKey == null)
				this.HZKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\TulgaGames\Horizons\");
			// If neither key exists, HZPath stays null and the tree stays empty until a root is
			// chosen with Change Root.
			if (this.HZKey != null) {
				this.HZPath = this.HZKey.GetValue("").ToString();
				TreeNode rootNode = new System.Windows.Forms.TreeNode();
				// rootNode has empty Text, which tells PopulateTree to add the top-level folders
				// straight to the tree.
				this.PopulateTree(rootNode,this.HZPath + @"\resources\textures_agh");
			}
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem(new string[] {
																													 "very_very_long_file_name_can_go_here.agh",
																													 "1024",
																													 "1024",
																													 "9",
																													 "32bpp",
																													 "DXT5",
																													 "8",
																													 "8",
																													 "8",
																													 "8",
																													 "0",
																													 "0"}, -1);
			System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem("");
			System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem("");
			System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem("");
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AGHViewer));
			this.textureFolderTree = new System.Windows.Forms.TreeView();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuOptions = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItem19 = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.menuItem15 = new System.Windows.Forms.MenuItem();
			this.menuItem16 = new System.Windows.Forms.MenuItem();
			this.menuItem17 = new System.Windows.Forms.MenuItem();
			this.menuItem20 = new System.Windows.Forms.MenuItem();
			this.menuItem21 = new System.Windows.Forms.MenuItem();
			this.menuAbout = new System.Windows.Forms.MenuItem();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.filesMenu = new System.Windows.Forms.ContextMenu();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem18 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.statusBarFile = new System.Windows.Forms.StatusBarPanel();
			this.statusBarDim = new System.Windows.Forms.StatusBarPanel();
			this.statusBarDepth = new System.Windows.Forms.StatusBarPanel();
			this.statusBarDDS = new System.Windows.Forms.StatusBarPanel();
			this.statusBarAlpha = new System.Windows.Forms.StatusBarPanel();
			this.statusBarMipMaps = new System.Windows.Forms.StatusBarPanel();
			this.statusBarTintSelect = new System.Windows.Forms.StatusBarPanel();
			this.columnName = new System.Windows.Forms.ColumnHeader();
			this.columnWidth = new System.Windows.Forms.ColumnHeader();
			this.columnHeight = new System.Windows.Forms.ColumnHeader();
			this.columnMips = new System.Windows.Forms.ColumnHeader();
			this.columnDepth = new System.Windows.Forms.ColumnHeader();
			this.columnDDS = new System.Windows.Forms.ColumnHeader();
			this.columnRedBits = new System.Windows.Forms.ColumnHeader();
			this.columnGreenBits = new System.Windows.Forms.ColumnHeader();
			this.columnBlueBits = new System.Windows.Forms.ColumnHeader();
			this.columnAlphaBits = new System.Windows.Forms.ColumnHeader();
			this.columnLuminosityBits = new System.Windows.Forms.ColumnHeader();
			this.columnZBits = new System.Windows.Forms.ColumnHeader();
			this.splitter3 = new System.Windows.Forms.Splitter();
			this.toolTips = new System.Windows.Forms.ToolTip(this.components);
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.filesView = new System.Windows.Forms.ListView();
			this.AboutBox = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.ImagePanel = new System.Windows.Forms.Panel();
			this.pictureBox5 = new System.Windows.Forms.PictureBox();
			this.pictureBox4 = new System.Windows.Forms.PictureBox();
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.statusBarFile)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarDim)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarDepth)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarDDS)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarAlpha)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarMipMaps)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarTintSelect)).BeginInit();
			this.AboutBox.SuspendLayout();
			this.ImagePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// textureFolderTree
			// 
			this.textureFolderTree.Dock = System.Windows.Forms.DockStyle.Left;
			this.textureFolderTree.HideSelection = false;
			this.textureFolderTree.ImageIndex = -1;
			this.textureFolderTree.Location = new System.Drawing.Point(0, 0);
			this.textureFolderTree.Name = "textureFolderTree";
			this.textureFolderTree.SelectedImageIndex = -1;
			this.textureFolderTree.Size = new System.Drawing.Size(168, 449);
			this.textureFolderTree.TabIndex = 0;
			this.textureFolderTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.textureFolderTree_AfterSelect);
			this.textureFolderTree.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.textureFolderTree_BeforeExpand);
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(168, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(4, 449);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.menuItem1,
																					 this.menuOptions,
																					 this.menuAbout});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem2,
																					  this.menuItem3});
			this.menuItem1.Text = "&File";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 0;
			this.menuItem2.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
			this.menuItem2.Text = "&Change Root";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
			this.menuItem3.Text = "E&xit";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// menuOptions
			// 
			this.menuOptions.Index = 1;
			this.menuOptions.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.menuItem8,
																						this.menuItem11,
																						this.menuItem19,
																						this.menuItem12,
																						this.menuItem20,
																						this.menuItem21});
			this.menuOptions.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.menuOptions.Text = "&Options";
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 0;
			this.menuItem8.Shortcut = System.Windows.Forms.Shortcut.CtrlW;
			this.menuItem8.Text = "Scale image to fit &Window?";
			this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
			// 
			// menuItem11
			// 
			this.menuItem11.Checked = true;
			this.menuItem11.Index = 1;
			this.menuItem11.Shortcut = System.Windows.Forms.Shortcut.CtrlF;
			this.menuItem11.Text = "Display images &Flipped?";
			this.menuItem11.Click += new System.EventHandler(this.menuItem11_Click);
			// 
			// menuItem19
			// 
			this.menuItem19.Index = 2;
			this.menuItem19.Shortcut = System.Windows.Forms.Shortcut.CtrlT;
			this.menuItem19.Text = "&Tile image?";
			this.menuItem19.Click += new System.EventHandler(this.menuItem19_Click);
			// 
			// menuItem12
			// 
			this.menuItem12.Index = 3;
			this.menuItem12.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.menuItem13,
																					   this.menuItem14,
																					   this.menuItem15,
																					   this.menuItem16,
																					   this.menuItem17});
			this.menuItem12.Text = "&Default Conversion Format";
			// 
			// menuItem13
			// 
			this.menuItem13.Checked = true;
			this.menuItem13.Index = 0;
			this.menuItem13.RadioCheck = true;
			this.menuItem13.Shortcut = System.Windows.Forms.Shortcut.Ctrl1;
			this.menuItem13.Text = "&Tga";
			this.menuItem13.Click += new System.EventHandler(this.menuItem13_Click);
			// 
			// menuItem14
			// 
			this.menuItem14.Index = 1;
			this.menuItem14.RadioCheck = true;
			this.menuItem14.Shortcut = System.Windows.Forms.Shortcut.Ctrl2;
			this.menuItem14.Text = "&Dds";
			this.menuItem14.Click += new System.EventHandler(this.menuItem14_Click);
			// 
			// menuItem15
			// 
			this.menuItem15.Index = 2;
			this.menuItem15.RadioCheck = true;
			this.menuItem15.Shortcut = System.Windows.Forms.Shortcut.Ctrl3;
			this.menuItem15.Text = "&Png";
			this.menuItem15.Click += new System.EventHandler(this.menuItem15_Click);
			// 
			// menuItem16
			// 
			this.menuItem16.Index = 3;
			this.menuItem16.RadioCheck = true;
			this.menuItem16.Shortcut = System.Windows.Forms.Shortcut.Ctrl4;
			this.menuItem16.Text = "&Jpg";
			this.menuItem16.Click += new System.EventHandler(this.menuItem16_Click);
			// 
			// menuItem17
			// 
			this.menuItem17.Index = 4;
			this.menuItem17.RadioCheck = true;
			this.menuItem17.Shortcut = System.Windows.Forms.Shortcut.Ctrl5;
			this.menuItem17.Text = "&Bmp";
			this.menuItem17.Click += new System.EventHandler(this.menuItem17_Click);
			// 
			// menuItem20
			// 
			this.menuItem20.Index = 4;
			this.menuItem20.Text = "-";
			// 
			// menuItem21
			// 
			this.menuItem21.Index = 5;
			this.menuItem21.Text = "Save current &Options [eventually]";
			// 
			// menuAbout
			// 
			this.menuAbout.Index = 2;
			this.menuAbout.Shortcut = System.Windows.Forms.Shortcut.F1;
			this.menuAbout.Text = "&About";
			this.menuAbout.Click += new System.EventHandler(this.menuAbout_Click);
			// 
			// pictureBox
			// 
			this.pictureBox.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(100)), ((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.pictureBox.ContextMenu = this.filesMenu;
			this.pictureBox.Location = new System.Drawing.Point(128, 68);
			this.pictureBox.Name = "pictureBox";
			this.pictureBox.Size = new System.Drawing.Size(276, 200);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox.TabIndex = 2;
			this.pictureBox.TabStop = false;
			this.pictureBox.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBox_OnPaint);
			// 
			// filesMenu
			// 
			this.filesMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem4,
																					  this.menuItem5});
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 0;
			this.menuItem4.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
			this.menuItem4.Text = "&Save Selected";
			this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 1;
			this.menuItem5.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem18,
																					  this.menuItem6,
																					  this.menuItem7,
																					  this.menuItem9,
																					  this.menuItem10});
			this.menuItem5.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
			this.menuItem5.Text = "Save Selected &As";
			// 
			// menuItem18
			// 
			this.menuItem18.Index = 0;
			this.menuItem18.Text = "&Tga";
			this.menuItem18.Click += new System.EventHandler(this.menuItem18_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 1;
			this.menuItem6.Text = "&Dds";
			this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 2;
			this.menuItem7.Text = "&Png";
			this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 3;
			this.menuItem9.Text = "&Jpg";
			this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 4;
			this.menuItem10.Text = "&Bmp";
			this.menuItem10.Click += new System.EventHandler(this.menuItem10_Click);
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 449);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.statusBarFile,
																						 this.statusBarDim,
																						 this.statusBarDepth,
																						 this.statusBarDDS,
																						 this.statusBarAlpha,
																						 this.statusBarMipMaps,
																						 this.statusBarTintSelect});
			this.statusBar.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(704, 16);
			this.statusBar.TabIndex = 3;
			// 
			// statusBarFile
			// 
			this.statusBarFile.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarFile.Text = "No File Loaded.";
			this.statusBarFile.Width = 503;
			// 
			// statusBarDim
			// 
			this.statusBarDim.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.statusBarDim.MinWidth = 0;
			this.statusBarDim.Text = "0000x0000";
			this.statusBarDim.Width = 62;
			// 
			// statusBarDepth
			// 
			this.statusBarDepth.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.statusBarDepth.MinWidth = 0;
			this.statusBarDepth.Text = "00bpp";
			this.statusBarDepth.Width = 38;
			// 
			// statusBarDDS
			// 
			this.statusBarDDS.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.statusBarDDS.MinWidth = 0;
			this.statusBarDDS.Text = "DXTn";
			this.statusBarDDS.Width = 35;
			// 
			// statusBarAlpha
			// 
			this.statusBarAlpha.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.statusBarAlpha.MinWidth = 0;
			this.statusBarAlpha.Text = "X";
			this.statusBarAlpha.Width = 14;
			// 
			// statusBarMipMaps
			// 
			this.statusBarMipMaps.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.statusBarMipMaps.MinWidth = 0;
			this.statusBarMipMaps.Text = "00";
			this.statusBarMipMaps.ToolTipText = "Number of Mip Levels in original image.";
			this.statusBarMipMaps.Width = 20;
			// 
			// statusBarTintSelect
			// 
			this.statusBarTintSelect.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.Raised;
			this.statusBarTintSelect.MinWidth = 16;
			this.statusBarTintSelect.Text = "T.";
			this.statusBarTintSelect.ToolTipText = "Click here to pick tint. [not implemented yet]";
			this.statusBarTintSelect.Width = 16;
			// 
			// columnName
			// 
			this.columnName.Text = "File Name";
			this.columnName.Width = 230;
			// 
			// columnWidth
			// 
			this.columnWidth.Text = "Width";
			this.columnWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnWidth.Width = 43;
			// 
			// columnHeight
			// 
			this.columnHeight.Text = "Height";
			this.columnHeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnHeight.Width = 43;
			// 
			// columnMips
			// 
			this.columnMips.Text = "MipLevels";
			this.columnMips.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnMips.Width = 25;
			// 
			// columnDepth
			// 
			this.columnDepth.Text = "Depth";
			this.columnDepth.Width = 42;
			// 
			// columnDDS
			// 
			this.columnDDS.Text = "DDS";
			this.columnDDS.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnDDS.Width = 40;
			// 
			// columnRedBits
			// 
			this.columnRedBits.Text = "R";
			this.columnRedBits.Width = 20;
			// 
			// columnGreenBits
			// 
			this.columnGreenBits.Text = "G";
			this.columnGreenBits.Width = 20;
			// 
			// columnBlueBits
			// 
			this.columnBlueBits.Text = "B";
			this.columnBlueBits.Width = 20;
			// 
			// columnAlphaBits
			// 
			this.columnAlphaBits.Text = "A";
			this.columnAlphaBits.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.columnAlphaBits.Width = 20;
			// 
			// columnLuminosityBits
			// 
			this.columnLuminosityBits.Text = "L";
			this.columnLuminosityBits.Width = 20;
			// 
			// columnZBits
			// 
			this.columnZBits.Text = "Z";
			this.columnZBits.Width = 0;
			// 
			// splitter3
			// 
			this.splitter3.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter3.Location = new System.Drawing.Point(172, 112);
			this.splitter3.Name = "splitter3";
			this.splitter3.Size = new System.Drawing.Size(532, 8);
			this.splitter3.TabIndex = 6;
			this.splitter3.TabStop = false;
			this.splitter3.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitter3_SplitterMoved);
			// 
			// folderBrowserDialog1
			// 
			this.folderBrowserDialog1.ShowNewFolderButton = false;
			// 
			// filesView
			// 
			this.filesView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnName,
																						this.columnWidth,
																						this.columnHeight,
																						this.columnMips,
																						this.columnDepth,
																						this.columnDDS,
																						this.columnRedBits,
																						this.columnGreenBits,
																						this.columnBlueBits,
																						this.columnAlphaBits,
																						this.columnLuminosityBits,
																						this.columnZBits});
			this.filesView.ContextMenu = this.filesMenu;
			this.filesView.Dock = System.Windows.Forms.DockStyle.Top;
			this.filesView.FullRowSelect = true;
			this.filesView.GridLines = true;
			listViewItem1.Tag = "test";
			listViewItem2.Tag = "test3";
			listViewItem3.Tag = "test6";
			listViewItem4.Tag = "test9";
			this.filesView.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
																					  listViewItem1,
																					  listViewItem2,
																					  listViewItem3,
																					  listViewItem4});
			this.filesView.Location = new System.Drawing.Point(172, 0);
			this.filesView.Name = "filesView";
			this.filesView.Size = new System.Drawing.Size(532, 112);
			this.filesView.Sorting = System.Windows.Forms.SortOrder.Descending;
			this.filesView.TabIndex = 4;
			this.filesView.View = System.Windows.Forms.View.Details;
			this.filesView.Click += new System.EventHandler(this.filesView_Click);
			this.filesView.DoubleClick += new System.EventHandler(this.filesView_DoubleClick);
			this.filesView.SelectedIndexChanged += new System.EventHandler(this.filesView_IndexChanged);
			// 
			// AboutBox
			// 
			this.AboutBox.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.AboutBox.Controls.Add(this.label1);
			this.AboutBox.Controls.Add(this.pictureBox1);
			this.AboutBox.Location = new System.Drawing.Point(184, 136);
			this.AboutBox.Name = "AboutBox";
			this.AboutBox.Size = new System.Drawing.Size(168, 44);
			this.AboutBox.TabIndex = 7;
			this.AboutBox.Visible = false;
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
			this.label1.Location = new System.Drawing.Point(32, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(136, 44);
			this.label1.TabIndex = 1;
			this.label1.Text = "AGH Viewer Version 0.16a\nCoded by:\nAlex \"Pixelwright\" Morgan";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(32, 44);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
			// 
			// ImagePanel
			// 
			this.ImagePanel.Controls.Add(this.pictureBox5);
			this.ImagePanel.Controls.Add(this.pictureBox4);
			this.ImagePanel.Controls.Add(this.pictureBox3);
			this.ImagePanel.Controls.Add(this.pictureBox2);
			this.ImagePanel.Controls.Add(this.AboutBox);
			this.ImagePanel.Controls.Add(this.pictureBox);
			this.ImagePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ImagePanel.Location = new System.Drawing.Point(172, 120);
			this.ImagePanel.Name = "ImagePanel";
			this.ImagePanel.Size = new System.Drawing.Size(532, 329);
			this.ImagePanel.TabIndex = 8;
			this.ImagePanel.SizeChanged += new System.EventHandler(this.ImagePanel_SizeChanged);
			// 
			// pictureBox5
			// 
			this.pictureBox5.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(100)), ((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.pictureBox5.ContextMenu = this.filesMenu;
			this.pictureBox5.Location = new System.Drawing.Point(408, 68);
			this.pictureBox5.Name = "pictureBox5";
			this.pictureBox5.Size = new System.Drawing.Size(276, 200);
			this.pictureBox5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox5.TabIndex = 11;
			this.pictureBox5.TabStop = false;
			this.pictureBox5.Visible = false;
			// 
			// pictureBox4
			// 
			this.pictureBox4.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(100)), ((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.pictureBox4.ContextMenu = this.filesMenu;
			this.pictureBox4.Location = new System.Drawing.Point(128, 272);
			this.pictureBox4.Name = "pictureBox4";
			this.pictureBox4.Size = new System.Drawing.Size(276, 200);
			this.pictureBox4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox4.TabIndex = 10;
			this.pictureBox4.TabStop = false;
			this.pictureBox4.Visible = false;
			// 
			// pictureBox3
			// 
			this.pictureBox3.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(100)), ((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.pictureBox3.ContextMenu = this.filesMenu;
			this.pictureBox3.Location = new System.Drawing.Point(-152, 68);
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.Size = new System.Drawing.Size(276, 200);
			this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox3.TabIndex = 9;
			this.pictureBox3.TabStop = false;
			this.pictureBox3.Visible = false;
			// 
			// pictureBox2
			// 
			this.pictureBox2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(100)), ((System.Byte)(255)), ((System.Byte)(255)), ((System.Byte)(255)));
			this.pictureBox2.ContextMenu = this.filesMenu;
			this.pictureBox2.Location = new System.Drawing.Point(128, -136);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(276, 200);
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox2.TabIndex = 8;
			this.pictureBox2.TabStop = false;
			this.pictureBox2.Visible = false;
			// 
			// AGHViewer
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(704, 465);
			this.Controls.Add(this.ImagePanel);
			this.Controls.Add(this.splitter3);
			this.Controls.Add(this.filesView);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.textureFolderTree);
			this.Controls.Add(this.statusBar);
			this.Menu = this.mainMenu;
			this.Name = "AGHViewer";
			this.Text = "AGH Viewer";
			((System.ComponentModel.ISupportInitialize)(this.statusBarFile)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarDim)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarDepth)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarDDS)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarAlpha)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarMipMaps)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarTintSelect)).EndInit();
			this.AboutBox.ResumeLayout(false);
			this.ImagePanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Reads only the headers of each *.agh file in the folder. Each row gets subitems in
		/// column order: name, width, height, mips, depth, DDS code, then R, G, B, A, L and Z bit
		/// counts.
		/// </summary>
		private void PopulateList(string Path) {
			DirectoryInfo di = new DirectoryInfo(Path);
			foreach (FileInfo fi in di.GetFiles("*.agh")) {
				FileStream fs = File.OpenRead(fi.FullName);
				BinaryReader br = new BinaryReader(fs);
				AghHeader headers = new AghHeader();
				headers.FetchHeaders(br);
				br.Close();
				fs.Close();
				ListViewItem fileEntry = new ListViewItem();
				fileEntry.SubItems[0].Text = fi.Name;
				// Files with an embedded DDS header take their size from it. The others use the
				// AGH header's own width and height.
				if (headers.dwWithDDS == 1) {
					fileEntry.SubItems.Add(headers.ddsHeader.dwWidth.ToString());
					fileEntry.SubItems.Add(headers.ddsHeader.dwHeight.ToString());
				}
				else {
					fileEntry.SubItems.Add(headers.dwWidth.ToString());
					fileEntry.SubItems.Add(headers.dwHeight.ToString());
				}
				fileEntry.SubItems.Add(headers.dwMipMapCount.ToString());
				fileEntry.SubItems.Add(headers.getDepth(headers.dwTextureType).ToString()+"bpp");
				// The four FourCC bytes are turned into chars, so the bytes D, X, T, 5 give
				// "DXT5". Files without DDS get an empty string, which keeps every later column at
				// the same index.
				if (headers.dwWithDDS == 1)
					fileEntry.SubItems.Add((char)headers.ddsHeader.ddpfPixelFormat.dwFourCC[0]+""+(char)headers.ddsHeader.ddpfPixelFormat.dwFourCC[1]+""+(char)headers.ddsHeader.ddpfPixelFormat.dwFourCC[2]+""+(char)headers.ddsHeader.ddpfPixelFormat.dwFourCC[3]);
				else
					fileEntry.SubItems.Add("");
				fileEntry.SubItems.Add(headers.getRedBits(headers.dwTextureType).ToString());
				// Index 6 is the red column: 0 name, 1 width, 2 height, 3 mips, 4 depth, 5 DDS.
				// Zero bit counts are blanked so that only channels present show a number.
				if (fileEntry.SubItems[6].Text == "0") fileEntry.SubItems[6].Text = "";
				fileEntry.SubItems.Add(headers.getGreenBits(headers.dwTextureType).ToString());
				if (fileEntry.SubItems[7].Text == "0") fileEntry.SubItems[7].Text = "";
				fileEntry.SubItems.Add(headers.getBlueBits(headers.dwTextureType).ToString());
				if (fileEntry.SubItems[8].Text == "0") fileEntry.SubItems[8].Text = "";
				fileEntry.SubItems.Add(headers.getAlphaBits(headers.dwTextureType).ToString());
				if (fileEntry.SubItems[9].Text == "0") fileEntry.SubItems[9].Text = "";
				fileEntry.SubItems.Add(headers.getLuminosityBits(headers.dwTextureType).ToString());
				if (fileEntry.SubItems[10].Text == "0") fileEntry.SubItems[10].Text = "";
				fileEntry.SubItems.Add(headers.getZBits(headers.dwTextureType).ToString());
				if (fileEntry.SubItems[11].Text == "0") fileEntry.SubItems[11].Text = "";
				
				
				// The list sorts in descending order, so rows are placed by name as they are
				// added, not in directory order.
				filesView.Items.Add(fileEntry);
			}
		}
		/// <summary>
		/// Adds one level of subfolders under parentNode. A node's children are read only when it
		/// is expanded.
		/// </summary>
		private void PopulateTree(TreeNode parentNode, string Path) {
			DirectoryInfo di = new DirectoryInfo(Path);
			foreach (DirectoryInfo diTemp in di.GetDirectories()) {
				TreeNode tn = new TreeNode();
				tn.Text = diTemp.Name;
				// A folder that has subfolders gets an empty placeholder child so the tree draws
				// an expand sign. BeforeExpand swaps the placeholder for the real children.
				if (diTemp.GetDirectories().Length > 0) {
					tn.ImageIndex = 1;
					tn.SelectedImageIndex = 0;
					tn.Nodes.Add("");
				}
				else {
					tn.ImageIndex = 0;
					tn.SelectedImageIndex = 0;
				}
				// Empty Text marks the root node made by the constructor or Change Root. That node
				// is never added to the tree, so its children go to the top level.
				if (parentNode.Text != "")
					parentNode.Nodes.Add(tn);
				else
					textureFolderTree.Nodes.Add(tn);
			}
		}
		private void textureFolderTree_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			try {
				// Children are cleared and read again on every expand, so the tree shows the
				// folders on disk at the time of expanding. If reading fails, the node stays empty
				// and the error is shown.
				e.Node.Nodes.Clear();
				// FullPath joins node texts with backslashes. A node "walls" under "city" gives
				// HZPath\resources\textures_agh\city\walls.
				this.PopulateTree(e.Node,this.HZPath+"\\resources\\textures_agh\\"+e.Node.FullPath);
			}
			catch(Exception exTemp) {
				MessageBox.Show(exTemp.Message);
			}
			if (e.Node.GetNodeCount(false) > 0) {
				e.Node.ImageIndex = 1;
				e.Node.SelectedImageIndex = 0;
			}
		}
		private void textureFolderTree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			try {
				// The list is cleared first. If one file's header read throws, the loop stops
				// there, so only the rows before it stay listed.
				this.filesView.Items.Clear();
				this.PopulateList(this.HZPath+"\\resources\\textures_agh\\"+e.Node.FullPath);
			}
			catch(Exception exTemp) {
				MessageBox.Show(exTemp.Message);
			}
		}
		private void filesView_IndexChanged(object sender, System.EventArgs e) {
			// This handler needs both a selected tree node and a focused list item, and does nothing
			// without them: it also fires when the selection is cleared.
			if (this.textureFolderTree.SelectedNode == null || this.filesView.FocusedItem == null) return;
			// The file is found again from the selected folder node and the focused item's name.
			// The path is not kept in the row.
			string path = this.HZPath + @"\resources\textures_agh\"+this.textureFolderTree.SelectedNode.FullPath+@"\"+this.filesView.FocusedItem.Text;
			FileStream fs = File.OpenRead(path);
			BinaryReader br = new BinaryReader(fs);
			AghHeader headers = new AghHeader();
			headers.FetchHeaders(br);
			// The pixel byte count is the stored level size minus 8. A stored size of 65544 gives
			// 65536 bytes, read from the level's offset.
			int size = headers.dwMipMapSize[this.MipLevel]-8;
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);
			fs.Seek(headers.getOffset(this.MipLevel),SeekOrigin.Begin);
			byte[] data = br.ReadBytes(size);
			try {
				// dwWithDDS picks how the 128-byte DDS header is made: 4 bytes of magic plus the
				// 124-byte header, with the pixels after it.
				switch (headers.dwWithDDS) {
					case 0:
						// Room for the header plus the pixels. bw writes into ms at its current
						// position, so the seeks place both writers.
						ms.SetLength(size+128);
						ms.Seek(0,SeekOrigin.Begin);
						
						bw.Write(headers.ddsHeader.dwMagic);
						bw.Write(headers.ddsHeader.dwSize);
						bw.Write(headers.ddsHeader.dwFlags);
						bw.Write(headers.ddsHeader.dwHeight);
						bw.Write(headers.ddsHeader.dwWidth);
						bw.Write(headers.ddsHeader.dwPitchOrLinearSize);
						bw.Write(headers.ddsHeader.dwDepth);
						bw.Write(headers.ddsHeader.dwMipMapCount);
						// These 44 zero bytes fill the header's eleven reserved DWORDs. The 8 zero
						// bytes further down fill the two caps DWORDs that follow caps1 and caps2.
						bw.Write(new byte[44]);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.dwSize);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.dwFlags);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.dwFourCC);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.dwRGBBitCount);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.dwRBitMask);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.dwGBitMask);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.dwBBitMask);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.RGBAlphaBitMask);
						bw.Write(headers.ddsHeader.ddsCaps.dwCaps1);
						bw.Write(headers.ddsHeader.ddsCaps.dwCaps2);
						bw.Write(new byte[8]);
						bw.Write(headers.ddsHeader.dwReserved2);
						
						ms.Write(data,0,size);
						ms.Seek(0,SeekOrigin.Begin);
						break;
					case 1:
						ms.SetLength(size+128);
						ms.Seek(0,SeekOrigin.Begin);
						
						// The file's own DDS header is copied from file bytes 128 to 255, then the
						// level's pixels are appended after it.
						fs.Seek(128,SeekOrigin.Begin);
						byte[] headerData = br.ReadBytes(128);
						ms.Write(headerData,0,128);
						ms.Write(data,0,size);
						// In a DDS header, offset 12 is dwHeight and offset 16 is dwWidth (after
						// magic, dwSize and dwFlags). The copied dimensions are replaced by the
						// AGH header's.
						ms.Seek(12,SeekOrigin.Begin);
						bw.Write(headers.dwHeight);
						bw.Write(headers.dwWidth);
						ms.Seek(0,SeekOrigin.Begin);
						break;
					default:
						MessageBox.Show("This should never happen!","OMG!  WTFBBQ?");
						break;
				}
				// ms was rewound to 0 in both cases, so the loader reads from the header onward.
				this.currentImage = TextureLoader.FromStream(this.D3Device,ms);
				ms.Close();
				data = null;
				// pictureBox may still hold the previous bitmap here. The layout is run again at
				// the end, once the new bitmap is in place.
				this.ImagePanel_SizeChanged(null,null);
				this.updateStatusBar(headers);
			}
			catch (InvalidDataException idt)  {
				MessageBox.Show(idt.Message+idt.StackTrace);
			}
			br.Close();
			fs.Close();
			// Nothing is shown when no texture has loaded yet.
			if (this.currentImage == null) return;
			if (this.pictureBox.Image != null) this.pictureBox.Image.Dispose();
			// The texture is written as PNG and decoded by GDI+, so the picture box gets an
			// ordinary Bitmap. The previous one is disposed first.
			this.pictureBox.Image = Image.FromStream(TextureLoader.SaveToStream(ImageFileFormat.Png,this.currentImage));
			// Flipped display is the default because menuItem11 starts checked; toggling the
			// option runs this handler again.
			if (menuItem11.Checked) this.pictureBox.Image.RotateFlip(RotateFlipType.Rotate180FlipX);
			// With tiling on, the four neighbours are given the same bitmap object as pictureBox,
			// not copies.
			if (menuItem19.Checked) {
				if (this.pictureBox2.Image != null) this.pictureBox2.Image.Dispose();
				if (this.pictureBox3.Image != null) this.pictureBox3.Image.Dispose();
				if (this.pictureBox4.Image != null) this.pictureBox4.Image.Dispose();
				if (this.pictureBox5.Image != null) this.pictureBox5.Image.Dispose();
				this.pictureBox2.Image = this.pictureBox.Image;
				this.pictureBox3.Image = this.pictureBox.Image;
				this.pictureBox4.Image = this.pictureBox.Image;
				this.pictureBox5.Image = this.pictureBox.Image;
			}
			this.ImagePanel_SizeChanged(null,null);
		}
		/// <summary>
		/// A click runs the layout again without reloading the texture.
		/// </summary>
		private void filesView_Click(object sender, EventArgs e) {
			this.ImagePanel_SizeChanged(null,null);
		}
		private void filesView_DoubleClick(object sender, EventArgs e) {
			// Saves the last previewed texture to a relative path, so it lands in the working
			// directory. With defaultFormat Tga, "rock.agh" is saved as "rock.agh.Tga".
			if (this.currentImage != null) TextureLoader.Save(this.filesView.FocusedItem.SubItems[0].Text+"."+defaultFormat.ToString(),defaultFormat,this.currentImage);
		}
		/// <summary>
		/// Makes a windowed device on the picture box with a discard swap and a 16-bit depth
		/// buffer, using software vertex processing. It returns false on a DirectXException so that
		/// Main can stop.
		/// </summary>
		public bool InitializeGraphics()
		{
			try
			{
				D3Device = null;
				presentParams.Windowed = true;
				presentParams.SwapEffect = SwapEffect.Discard;
				presentParams.EnableAutoDepthStencil = true;
				presentParams.AutoDepthStencilFormat = DepthFormat.D16;
				presentParams.DeviceWindow = this.pictureBox;
				
				D3Device = new Device(0,DeviceType.Hardware,pictureBox.Handle,CreateFlags.SoftwareVertexProcessing,presentParams);

				return true;
			}   
			catch (DirectXException)
			{
				return false;
			}
		}
		public void OnCreateDevice(object sender, EventArgs e)
		{
		}
		
		public void OnResetDevice(object sender, EventArgs e)
		{
			// If an item is focused, this runs the double-click handler, which saves the current
			// texture again in the default format.
			if (this.filesView.FocusedItem != null) this.filesView_DoubleClick(null,null);
		}
		
		private void pictureBox_OnPaint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		}
		
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()  {
			// The form is run without Application.Run. While the window exists, the loop sleeps
			// 250 ms and then handles queued messages, so input can wait up to a quarter second.
			using (AGHViewer aghViewer = new AGHViewer()) {	
				if (!aghViewer.InitializeGraphics())
				{
					MessageBox.Show("Could not initialize Direct3D.");
					return;
				}
				aghViewer.Show();
				while (aghViewer.Created) {
					Thread.Sleep(250);
					Application.DoEvents();
				}
			}
		}
		private void menuAbout_Click(object sender, System.EventArgs e)
		{
			if (!this.AboutBox.Visible) {
				// The box is centred in its parent. With a parent 532 wide and a box 168 wide,
				// Left = 266 - 84 = 182.
				this.AboutBox.Left = this.AboutBox.Parent.Width/2-this.AboutBox.Width/2;
				this.AboutBox.Top = this.AboutBox.Parent.Height/2-this.AboutBox.Height/2;
				this.AboutBox.Show();
			}
			else
				this.AboutBox.Hide();
		}
		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			// Disposing the form destroys its window, so Created turns false and Main's loop ends.
			this.Dispose(true);
		}
		private void splitter3_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
		{
			
		}
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			// The current folder is saved before the dialog opens, so a cancel or the same choice
			// leaves the tree as it is.
			string TempPath = this.folderBrowserDialog1.SelectedPath;
			// A cancelled dialog keeps the folder it had (Mono empties it on Cancel).
			if (this.folderBrowserDialog1.ShowDialog() != DialogResult.OK) this.folderBrowserDialog1.SelectedPath = TempPath;
			if (this.folderBrowserDialog1.SelectedPath != TempPath) {
				// Removing the selected node selects another, which lists its folder: the tree and
				// the list are emptied before HZPath changes.
				this.textureFolderTree.Nodes.Clear();
				this.filesView.Items.Clear();
				this.HZPath = this.folderBrowserDialog1.SelectedPath;
				TreeNode rootNode = new System.Windows.Forms.TreeNode();
				// The chosen folder is treated as the install root, so \resources\textures_agh is
				// appended just as for the registry path.
				this.PopulateTree(rootNode,this.HZPath + @"\resources\textures_agh");
			}
		}
		
		/// <summary>
		/// Repeats the preview's stream building for the file named by fileName in the selected
		/// folder, and saves the result. It does nothing when no folder node is selected.
		/// </summary>
		private void customSave(string fileName, ImageFileFormat Format) {
			if (this.textureFolderTree.SelectedNode == null) return;
			string path = this.HZPath + @"\resources\textures_agh\"+this.textureFolderTree.SelectedNode.FullPath+@"\"+fileName;
			FileStream fs = File.OpenRead(path);
			BinaryReader br = new BinaryReader(fs);
			AghHeader headers = new AghHeader();
			headers.FetchHeaders(br);
			int size = headers.dwMipMapSize[this.MipLevel]-8;
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);
			fs.Seek(headers.getOffset(this.MipLevel),SeekOrigin.Begin);
			byte[] data = br.ReadBytes(size);
			try {
				switch (headers.dwWithDDS) {
					case 0:
						ms.SetLength(size+128);
						ms.Seek(0,SeekOrigin.Begin);
						
						bw.Write(headers.ddsHeader.dwMagic);
						bw.Write(headers.ddsHeader.dwSize);
						bw.Write(headers.ddsHeader.dwFlags);
						bw.Write(headers.ddsHeader.dwHeight);
						bw.Write(headers.ddsHeader.dwWidth);
						bw.Write(headers.ddsHeader.dwPitchOrLinearSize);
						bw.Write(headers.ddsHeader.dwDepth);
						bw.Write(headers.ddsHeader.dwMipMapCount);
						bw.Write(new byte[44]);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.dwSize);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.dwFlags);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.dwFourCC);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.dwRGBBitCount);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.dwRBitMask);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.dwGBitMask);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.dwBBitMask);
						bw.Write(headers.ddsHeader.ddpfPixelFormat.RGBAlphaBitMask);
						bw.Write(headers.ddsHeader.ddsCaps.dwCaps1);
						bw.Write(headers.ddsHeader.ddsCaps.dwCaps2);
						bw.Write(new byte[8]);
						bw.Write(headers.ddsHeader.dwReserved2);
						
						ms.Write(data,0,size);
						ms.Seek(0,SeekOrigin.Begin);
						break;
					case 1:
						ms.SetLength(size+128);
						ms.Seek(0,SeekOrigin.Begin);
						
						fs.Seek(128,SeekOrigin.Begin);
						byte[] headerData = br.ReadBytes(128);
						ms.Write(headerData,0,128);
						ms.Write(data,0,size);
						ms.Seek(12,SeekOrigin.Begin);
						bw.Write(headers.dwHeight);
						bw.Write(headers.dwWidth);
						ms.Seek(0,SeekOrigin.Begin);
						break;
					default:
						MessageBox.Show("This should never happen!","OMG!  WTFBBQ?");
						break;
				}
				// Each selected file is decoded again from disk instead of reusing the preview, so
				// a save never depends on which item is being shown, and the preview is left as it is.
				this.D3Device.SetTransform(TransformType.Texture0,new Matrix());
				Microsoft.DirectX.Direct3D.Texture texture = TextureLoader.FromStream(this.D3Device,ms);
				ms.Close();
				data = null;
				// The relative name puts the file in the working directory. For example,
				// "rock.agh" saved as Png becomes "rock.agh.Png".
				TextureLoader.Save(fileName+"."+Format.ToString(),Format,texture);
			}
			catch (InvalidDataException idt)  {
				MessageBox.Show(idt.Message+idt.StackTrace);
			}
			br.Close();
			fs.Close();
		}
		private void menuItem4_Click(object sender, System.EventArgs e)
		{
			// Each selected row is saved on its own. Every format item below uses the same loop
			// with a fixed format.
			for(int i=0; i<this.filesView.SelectedItems.Count;i++)
				customSave(this.filesView.SelectedItems[i].Text,this.defaultFormat);
		}
		private void menuItem18_Click(object sender, System.EventArgs e)
		{
			for(int i=0; i<this.filesView.SelectedItems.Count;i++)
				customSave(this.filesView.SelectedItems[i].Text,ImageFileFormat.Tga);
		}
		private void menuItem6_Click(object sender, System.EventArgs e)
		{
			for(int i=0; i<this.filesView.SelectedItems.Count;i++)
				customSave(this.filesView.SelectedItems[i].Text,ImageFileFormat.Dds);
		}
		private void menuItem7_Click(object sender, System.EventArgs e)
		{
			for(int i=0; i<this.filesView.SelectedItems.Count;i++)
				customSave(this.filesView.SelectedItems[i].Text,ImageFileFormat.Png);
		}
		private void menuItem9_Click(object sender, System.EventArgs e)
		{
			for(int i=0; i<this.filesView.SelectedItems.Count;i++)
				customSave(this.filesView.SelectedItems[i].Text,ImageFileFormat.Jpg);
		}
		private void menuItem10_Click(object sender, System.EventArgs e)
		{
			for(int i=0; i<this.filesView.SelectedItems.Count;i++)
				customSave(this.filesView.SelectedItems[i].Text,ImageFileFormat.Bmp);
		}
		private void pictureBox1_Click(object sender, System.EventArgs e)
		{
			// Clicking the icon hides the about box, just as the About menu item does when the box
			// is shown.
			this.AboutBox.Hide();
		}
		private void ImagePanel_SizeChanged(object sender, System.EventArgs e)
		{
			// The fit box is the panel minus 4 pixels, which leaves a 2-pixel margin on each side.
			// The image is shrunk if it does not fit, or stretched if the scale option is checked.
			if (this.pictureBox.Image != null) {
				if (this.currentImage.GetLevelDescription(0).Width > this.ImagePanel.Width-4 || this.currentImage.GetLevelDescription(0).Height > this.ImagePanel.Height-4 || this.menuItem8.Checked) {
					// A too-tall image is fitted by height first. On a 532x329 panel the box is
					// 528x325, so a 1024x1024 image becomes 325x325, which also fits the width.
					if (this.currentImage.GetLevelDescription(0).Height > this.ImagePanel.Height-4) {
						this.pictureBox.Height = this.ImagePanel.Height-4;
						this.pictureBox.Width = (int)(this.currentImage.GetLevelDescription(0).Width * ((double)(this.ImagePanel.Height-4)/this.currentImage.GetLevelDescription(0).Height));
						if (this.pictureBox.Width > this.ImagePanel.Width-4) {
							this.pictureBox.Width = this.ImagePanel.Width-4;
							this.pictureBox.Height = (int)(this.currentImage.GetLevelDescription(0).Height * ((double)(this.ImagePanel.Width-4)/this.currentImage.GetLevelDescription(0).Width));
						}
					}
					else {
						// Otherwise the image is fitted by width first. A 1024x256 image becomes
						// 528 by 256*528/1024 = 132. A 64x64 image with scaling on becomes
						// 528x528, so it is cut back to 325x325.
						this.pictureBox.Width = this.ImagePanel.Width-4;
						this.pictureBox.Height = (int)(this.currentImage.GetLevelDescription(0).Height * ((double)(this.ImagePanel.Width-4)/this.currentImage.GetLevelDescription(0).Width));
						if (this.pictureBox.Height > this.ImagePanel.Height-4) {
							this.pictureBox.Height = this.ImagePanel.Height-4;
							this.pictureBox.Width = (int)(this.currentImage.GetLevelDescription(0).Width * ((double)(this.ImagePanel.Height-4)/this.currentImage.GetLevelDescription(0).Height));
						}
					}
				}
				else {
					// Images that fit are shown at their level-0 size without scaling.
					this.pictureBox.Width = this.currentImage.GetLevelDescription(0).Width;
					this.pictureBox.Height = this.currentImage.GetLevelDescription(0).Height;
				}
				// The picture is centred. A 325x325 picture on a 532x329 panel gets Left 103 and
				// Top 2.
				pictureBox.Left = (this.ImagePanel.Width-pictureBox.Width)/2;
				pictureBox.Top = (this.ImagePanel.Height-pictureBox.Height)/2;
			}
			else {
				// With no image, the picture box fills the panel inside the 2-pixel margin.
				this.pictureBox.Width = this.ImagePanel.Width-4;
				this.pictureBox.Height = this.ImagePanel.Height-4;
				pictureBox.Left = 2;
				pictureBox.Top = 2;
			}
			if (this.menuItem19.Checked) {
				pictureBox2.Width = pictureBox.Width;
				pictureBox3.Width = pictureBox.Width;
				pictureBox4.Width = pictureBox.Width;
				pictureBox5.Width = pictureBox.Width;

				pictureBox2.Height = pictureBox.Height;
				pictureBox3.Height = pictureBox.Height;
				pictureBox4.Height = pictureBox.Height;
				pictureBox5.Height = pictureBox.Height;

				// The copies touch the centre picture above, to the left, below and to the right.
				// Any part outside the panel is clipped.
				pictureBox2.Top = pictureBox.Top-pictureBox.Height;
				pictureBox2.Left = pictureBox.Left;
				pictureBox3.Top = pictureBox.Top;
				pictureBox3.Left = pictureBox.Left-pictureBox.Width;
				pictureBox4.Top = pictureBox.Bottom;
				pictureBox4.Left = pictureBox.Left;
				pictureBox5.Top = pictureBox.Top;
				pictureBox5.Left = pictureBox.Right;
			}
		}
		private void updateStatusBar(AghHeader header) {
			// Needs both a selected folder node and a focused item, which filesView_IndexChanged
			// checks before calling here.
			this.statusBarFile.Text = this.HZPath + @"\resources\textures_agh\"+this.textureFolderTree.SelectedNode.FullPath+@"\"+this.filesView.FocusedItem.Text;
			this.statusBarDDS.Text = (char)header.ddsHeader.ddpfPixelFormat.dwFourCC[0]+""+(char)header.ddsHeader.ddpfPixelFormat.dwFourCC[1]+""+(char)header.ddsHeader.ddpfPixelFormat.dwFourCC[2]+""+(char)header.ddsHeader.ddpfPixelFormat.dwFourCC[3];
			this.statusBarDepth.Text = header.getDepth(header.dwTextureType).ToString();
			// The size shown is the AGH header's own, even for files whose list row takes its size
			// from the embedded DDS header.
			this.statusBarDim.Text = header.dwWidth.ToString()+@"x"+header.dwHeight.ToString();
			this.statusBarMipMaps.Text = header.dwMipMapCount.ToString();
			// The alpha panel shows X only when the texture type has alpha bits.
			if (header.getAlphaBits(header.dwTextureType) > 0)
				this.statusBarAlpha.Text = "X";
			else
				this.statusBarAlpha.Text = "";
		}
		private void menuItem8_Click(object sender, System.EventArgs e)
		{
			// Scaling and tiling exclude each other. Turning scaling on first turns tiling off.
			// Because menuItem19_Click calls back only when scaling is already checked, the two
			// calls cannot loop.
			if (!this.menuItem8.Checked) {
				if (this.menuItem19.Checked)
					this.menuItem19_Click(null,null);
			}
			this.menuItem8.Checked = !this.menuItem8.Checked;
			this.ImagePanel_SizeChanged(null,null);
		}
		private void menuItem11_Click(object sender, System.EventArgs e)
		{
			this.menuItem11.Checked = !this.menuItem11.Checked;
			// The focused texture is shown again, flipped as checked on a fresh image: libgdiplus
			// ignores a flip on a bitmap that has been drawn.
			if (this.filesView.FocusedItem != null) this.filesView_IndexChanged(null,null);
		}
		/// <summary>
		/// The five format handlers act as a radio group. Each one sets defaultFormat and checks
		/// only its own item, so any new format item must clear all the others.
		/// </summary>
		private void menuItem13_Click(object sender, System.EventArgs e) {
			this.defaultFormat = ImageFileFormat.Tga;
			this.menuItem13.Checked = true;
			this.menuItem14.Checked = false;
			this.menuItem15.Checked = false;
			this.menuItem16.Checked = false;
			this.menuItem17.Checked = false;
		}
		private void menuItem14_Click(object sender, System.EventArgs e) {
			this.defaultFormat = ImageFileFormat.Dds;
			this.menuItem13.Checked = false;
			this.menuItem14.Checked = true;
			this.menuItem15.Checked = false;
			this.menuItem16.Checked = false;
			this.menuItem17.Checked = false;
		}
		private void menuItem15_Click(object sender, System.EventArgs e) {
			this.defaultFormat = ImageFileFormat.Png;
			this.menuItem13.Checked = false;
			this.menuItem14.Checked = false;
			this.menuItem15.Checked = true;
			this.menuItem16.Checked = false;
			this.menuItem17.Checked = false;
		}
		private void menuItem16_Click(object sender, System.EventArgs e) {
			this.defaultFormat = ImageFileFormat.Jpg;
			this.menuItem13.Checked = false;
			this.menuItem14.Checked = false;
			this.menuItem15.Checked = false;
			this.menuItem16.Checked = true;
			this.menuItem17.Checked = false;
		}
		private void menuItem17_Click(object sender, System.EventArgs e) {
			this.defaultFormat = ImageFileFormat.Bmp;
			this.menuItem13.Checked = false;
			this.menuItem14.Checked = false;
			this.menuItem15.Checked = false;
			this.menuItem16.Checked = false;
			this.menuItem17.Checked = true;
		}
		private void menuItem19_Click(object sender, System.EventArgs e) {
			// Turning tiling on first turns scaling off, the mirror of menuItem8_Click.
			if (!this.menuItem19.Checked) {
				if (this.menuItem8.Checked)
					this.menuItem8_Click(null,null);
			}
			this.menuItem19.Checked = !this.menuItem19.Checked;
			if (this.menuItem19.Checked) {
				pictureBox2.Image = this.pictureBox.Image;
				pictureBox3.Image = this.pictureBox.Image;
				pictureBox4.Image = this.pictureBox.Image;
				pictureBox5.Image = this.pictureBox.Image;
				// The layout runs before the copies are shown, so they appear already in place
				// around the centre picture.
				this.ImagePanel_SizeChanged(null,null);
				this.pictureBox2.Visible = true;
				this.pictureBox3.Visible = true;
				this.pictureBox4.Visible = true;
				this.pictureBox5.Visible = true;
			}
				else {
				// Turning tiling off clears the shared bitmap from the copies and hides them. The
				// centre picture keeps it.
				this.pictureBox2.Image = null;
				this.pictureBox3.Image = null;
				this.pictureBox4.Image = null;
				this.pictureBox5.Image = null;
				this.pictureBox2.Visible = false;
				this.pictureBox3.Visible = false;
				this.pictureBox4.Visible = false;
				this.pictureBox5.Visible = false;
			}
		}
	}
}

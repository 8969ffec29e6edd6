/*
 * Main window for UMD and NMD e-books. A file named on the command line, dropped on the window or
 * picked in the open dialog goes to openUMD if its name ends in .umd, and to openNMD otherwise.
 * UMD text books show one chapter at a time, and UMD picture books show thumbnails that can be
 * exported. NMD books are rendered whole, and their audio links are played through PlayMp3 and
 * clsMCI. A menu command registers both extensions to open this executable.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace _brinomex.ViewMBook
{
	#region 类 Form1
	#region 类说明
	/// <summary>
	/// 主窗体，用于浏览 UMD/NMD 电子书
	/// </summary>
	#endregion
	public class Form1 : System.Windows.Forms.Form
	{
		#region 控件
		private Khendys.Controls.ExRichTextBox textBoxContent;
		private System.Windows.Forms.ListView listViewChapters;
		private System.Windows.Forms.ColumnHeader columnHeaderTitle;
		private System.Windows.Forms.PictureBox pbCover;
		private System.Windows.Forms.Label lbTitle;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem 菜单_文件_打开;
		private System.Windows.Forms.MenuItem 菜单_文件_退出;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem 菜单_帮助_访问网站;
		/// <summary>
		/// Hosts listView1 and covers the text area when visible; openUMD shows it only for picture
		/// books.
		/// </summary>
		private System.Windows.Forms.Panel panel1;
		/// <summary>
		/// Thumbnail list for picture books; item i corresponds to image i of MHsChapterJpg, which
		/// the export handlers rely on.
		/// </summary>
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem 编辑_图片;
		private System.Windows.Forms.MenuItem 图片_导出所有;
		private System.Windows.Forms.MenuItem 图片_导出选择;
		private System.Windows.Forms.MenuItem 菜单_文件_注册关联;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.ComponentModel.IContainer components;
		#endregion

		#region 变量
		/// <summary>
		/// 当前打开的UMD文件
		/// </summary>
		private UMD.UMDFile umdFile;
		/// <summary>
		/// 当前打开的NMD文件
		/// </summary>
		private NMD.NMDFile nmdFile;
		#endregion

		#region 构造方法
		#region 构造方法 Form1(string[] args)
		/// <summary>
		/// Chaining to the parameterless constructor builds the controls before any file is opened
		/// from the arguments.
		/// </summary>
		public Form1(string[] args) : this()
		{
			// 以命令行传入的第一个文件打开
			if (args.Length > 0)
			{
				string fileName = args[0];
				// The check is case-insensitive; every other name, whatever its extension, goes to
				// the NMD reader.
				if (fileName.ToLower().EndsWith(".umd")) openUMD(fileName); else openNMD(fileName);
			}
		}
		#endregion

		/// <summary>
		/// MP3播放器
		/// </summary>
		private clsMCI mp = null;

		#region 构造方法 Form1()
		public Form1()
		{
			InitializeComponent();
			menuItem6.Visible = false;
		}
		#endregion
		#endregion

		#region 方法
		#region 方法 openNMD
		#region 方法说明
		/// <summary>
		/// 打开NMD文件并显示内容
		/// </summary>
		/// <param name="FilePath">文件路径</param>
		#endregion
		protected void openNMD(string FilePath)
		{
			listViewChapters.Items.Clear();
			textBoxContent.Clear();
			nmdFile = new NMD.NMDFile();
			if (nmdFile.Read(FilePath))
			{
				// After NMDFile.Read, slot 0 of Data is null, so this clears the cover picture.
				pbCover.Image = nmdFile.Data[0] as Image;
				panel1.Visible = false;
				// The full-content checkbox applies only to UMD chapters, so it is unchecked and
				// disabled here; the window is narrowed to 406 pixels.
				checkBox1.Checked = false;
				checkBox1.Enabled = false;
				this.Width = 406;
				// 循环显示所有章节的段落
				foreach (NMD.Chapter chapter in nmdFile.Chapters)
				{
					ListViewItem item = new ListViewItem(chapter.Name);
					listViewChapters.Items.Add(item);
					foreach (NMD.Paragraph para in chapter)
					{
						// Each paragraph becomes one line: audio as a link, text from txtData or
						// the paragraph's own Name, pictures as embedded images; other types add
						// only the line break.
						switch (para.Type)
						{
							case NMD.ParagraphType.aud:
								// 音频以链接的形式显示，点击时播放
								textBoxContent.AppendText(string.Format("http://{1}/Mp3/{0}", para.Name, para.Ref));
								break;
							case NMD.ParagraphType.txt:
								// A Ref of zero or below means the text is the paragraph's Name
								// itself.
								if (para.Ref > 0) textBoxContent.AppendText(nmdFile.txtData[para.Ref - 1] as string);
								else textBoxContent.AppendText(para.Name);
								break;
							case NMD.ParagraphType.pic:
								// NMDFile.Read already made Ref zero-based, and one more is
								// subtracted here: a stored 3 gives Ref 2 and Data[1].
								textBoxContent.InsertImage(nmdFile.Data[para.Ref - 1] as Image);
								break;
						}
						textBoxContent.AppendText("\r\n");
					}
				}
				textBoxContent.SelectionStart = 0;
				lbTitle.Text = string.Format("{0}-{1}", nmdFile.Title, nmdFile.Author);
			}
		}
		#endregion

		#region 方法 openUMD
		#region 方法说明
		/// <summary>
		/// 打开UMD文件并显示内容
		/// </summary>
		/// <param name="FilePath">文件路径</param>
		#endregion
		protected void openUMD(string FilePath)
		{
			listViewChapters.Items.Clear();
			textBoxContent.Clear();
			umdFile = new UMD.UMDFile();
			if (umdFile.Read(FilePath))
			{
				pbCover.Image = umdFile.Cover;
				// 没有封面时以第一张图片作为封面
				if (umdFile.Cover == null && umdFile.MHsChapterJpg.Count > 0) pbCover.Image = umdFile.MHsChapterJpg[0] as Image;
				lbTitle.Text = string.Format("{0}-{1}", umdFile.Title, umdFile.Author);
				// Text books fill the chapter list and stop, picture books go on to the thumbnail
				// view, and any other type shows only the cover and title.
				switch (umdFile.BookType)
				{
					case BookType.文字:
						panel1.Visible = false;
						// Chapters are added directly as list items, so UMD.Chapter is a
						// ListViewItem, and the selection handler casts back to it.
						foreach (UMD.Chapter chapter in umdFile.Chapters) listViewChapters.Items.Add(chapter);
						if (listViewChapters.Items.Count > 0) listViewChapters.Items[0].Selected = true;
						return;
					case BookType.写真:
						break;
					default:
						return;
				}

				// 写真类型，以图片列表显示
				if (umdFile.MHsChapterJpg.Count == 0) return;
				panel1.Visible = true;
				imageList1.Images.Clear();
				// 图片列表的尺寸最大为256，过大时按比例缩小
				float scale = Math.Min(1f, 256f / Math.Max(pbCover.Image.Width, pbCover.Image.Height));
				imageList1.ImageSize = new Size((int)(pbCover.Image.Width * scale), (int)(pbCover.Image.Height * scale));
				foreach (Image image in umdFile.MHsChapterJpg) imageList1.Images.Add(image);
				listView1.LargeImageList = imageList1;
				listView1.Clear();
				int chapterIndex = 0;
				int offset = 0;
				string caption;
				for (int i = 1; i <= umdFile.MHsChapterJpg.Count; i++)
				{
					caption = i.ToString();
					// 有章节标题时以章节标题作为图片说明
					if (umdFile.MHsChapterStr.Count > 0)
					{
						// chapterIndex tries the next chapter for each picture and steps back once
						// if that chapter starts after picture i - 1. Example: offsets 0 and 2
						// with titles A and B over three pictures give the captions A, A, B.
						offset = (int)umdFile.MHiChapterOff[chapterIndex];
						if (offset > i - 1) chapterIndex--;
						caption = (string)umdFile.MHsChapterStr[chapterIndex];
						chapterIndex++;
						if (chapterIndex >= umdFile.MHiChapterOff.Count) chapterIndex--;
					}
					listView1.Items.Add(caption, i - 1);
				}
			}
		}
		#endregion

		#region 方法 Dispose
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region 方法 InitializeComponent
		/// <summary>
		/// Builds and places the controls and wires their events; both the form and listView1
		/// accept file drops, since panel1 covers part of the form when visible.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.textBoxContent = new Khendys.Controls.ExRichTextBox();
			this.listViewChapters = new System.Windows.Forms.ListView();
			this.columnHeaderTitle = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.pbCover = new System.Windows.Forms.PictureBox();
			this.lbTitle = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.菜单_文件_打开 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.菜单_文件_注册关联 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.菜单_文件_退出 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.编辑_图片 = new System.Windows.Forms.MenuItem();
			this.图片_导出所有 = new System.Windows.Forms.MenuItem();
			this.图片_导出选择 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.菜单_帮助_访问网站 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.listView1 = new System.Windows.Forms.ListView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// textBoxContent
			// 
			this.textBoxContent.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
				| System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.textBoxContent.HiglightColor = Khendys.Controls.RtfColor.White;
			this.textBoxContent.Location = new System.Drawing.Point(192, 32);
			this.textBoxContent.Name = "textBoxContent";
			this.textBoxContent.ReadOnly = true;
			this.textBoxContent.Size = new System.Drawing.Size(584, 488);
			this.textBoxContent.TabIndex = 1;
			this.textBoxContent.Text = "";
			this.textBoxContent.TextColor = Khendys.Controls.RtfColor.Black;
			this.textBoxContent.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.textBoxContent_LinkClicked);
			// 
			// listViewChapters
			// 
			this.listViewChapters.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
				| System.Windows.Forms.AnchorStyles.Left;
			this.listViewChapters.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.columnHeaderTitle,
				this.columnHeader1});
			this.listViewChapters.FullRowSelect = true;
			this.listViewChapters.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewChapters.Location = new System.Drawing.Point(8, 256);
			this.listViewChapters.MultiSelect = false;
			this.listViewChapters.Name = "listViewChapters";
			this.listViewChapters.Size = new System.Drawing.Size(176, 272);
			this.listViewChapters.TabIndex = 2;
			this.listViewChapters.View = System.Windows.Forms.View.Details;
			this.listViewChapters.SelectedIndexChanged += new System.EventHandler(this.listViewChapters_SelectedIndexChanged);
			// 
			// columnHeaderTitle
			// 
			this.columnHeaderTitle.Text = "章节";
			this.columnHeaderTitle.Width = 110;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "长度";
			// 
			// pbCover
			// 
			this.pbCover.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbCover.Location = new System.Drawing.Point(8, 48);
			this.pbCover.Name = "pbCover";
			this.pbCover.Size = new System.Drawing.Size(174, 202);
			this.pbCover.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbCover.TabIndex = 3;
			this.pbCover.TabStop = false;
			// 
			// lbTitle
			// 
			this.lbTitle.Location = new System.Drawing.Point(16, 8);
			this.lbTitle.Name = "lbTitle";
			this.lbTitle.Size = new System.Drawing.Size(160, 32);
			this.lbTitle.TabIndex = 7;
			this.lbTitle.Text = "没有打开文件";
			this.lbTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(192, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(42, 17);
			this.label1.TabIndex = 8;
			this.label1.Text = "内容：";
			// 
			// checkBox1
			// 
			this.checkBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.checkBox1.Location = new System.Drawing.Point(672, 8);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.TabIndex = 9;
			this.checkBox1.Text = "显示所有内容";
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem1,
				this.menuItem5,
				this.menuItem2});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.菜单_文件_打开,
				this.menuItem7,
				this.菜单_文件_注册关联,
				this.menuItem4,
				this.菜单_文件_退出});
			this.menuItem1.Text = "文件(&F)";
			// 
			// 菜单_文件_打开
			// 
			this.菜单_文件_打开.Index = 0;
			this.菜单_文件_打开.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
			this.菜单_文件_打开.Text = "打开(&O)";
			this.菜单_文件_打开.Click += new System.EventHandler(this.菜单_文件_打开_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 1;
			this.menuItem7.Text = "-";
			// 
			// 菜单_文件_注册关联
			// 
			this.菜单_文件_注册关联.Index = 2;
			this.菜单_文件_注册关联.Text = "注册文件关联";
			this.菜单_文件_注册关联.Click += new System.EventHandler(this.菜单_文件_注册关联_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 3;
			this.menuItem4.Text = "-";
			// 
			// 菜单_文件_退出
			// 
			this.菜单_文件_退出.Index = 4;
			this.菜单_文件_退出.Text = "退出(&Q)";
			this.菜单_文件_退出.Click += new System.EventHandler(this.菜单_文件_退出_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 1;
			this.menuItem5.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.编辑_图片});
			this.menuItem5.Text = "编辑(&E)";
			// 
			// 编辑_图片
			// 
			this.编辑_图片.Index = 0;
			this.编辑_图片.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.图片_导出所有,
				this.图片_导出选择});
			this.编辑_图片.Text = "图片";
			this.编辑_图片.Popup += new System.EventHandler(this.图片_导出_Popup);
			// 
			// 图片_导出所有
			// 
			this.图片_导出所有.Index = 0;
			this.图片_导出所有.Text = "导出所有图片";
			this.图片_导出所有.Click += new System.EventHandler(this.图片_导出所有_Click);
			// 
			// 图片_导出选择
			// 
			this.图片_导出选择.Index = 1;
			this.图片_导出选择.Text = "导出选择图片";
			this.图片_导出选择.Click += new System.EventHandler(this.图片_导出选择_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 2;
			this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.菜单_帮助_访问网站,
				this.menuItem6,
				this.menuItem3});
			this.menuItem2.Text = "帮助(&H)";
			// 
			// 菜单_帮助_访问网站
			// 
			this.菜单_帮助_访问网站.Index = 0;
			this.菜单_帮助_访问网站.Text = "访问http://www.brinomex.example";
			this.菜单_帮助_访问网站.Click += new System.EventHandler(this.菜单_帮助_访问网站_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 1;
			this.menuItem6.Text = "访问http://www.galvevio.example";
			this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 2;
			this.menuItem3.Text = "关于...";
			// 
			// panel1
			// 
			this.panel1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
				| System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.panel1.Controls.Add(this.listView1);
			this.panel1.Location = new System.Drawing.Point(192, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(584, 520);
			this.panel1.TabIndex = 10;
			this.panel1.Visible = false;
			// 
			// listView1
			// 
			this.listView1.AllowDrop = true;
			this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView1.LabelWrap = false;
			this.listView1.Location = new System.Drawing.Point(0, 0);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(584, 520);
			this.listView1.TabIndex = 0;
			this.listView1.DragDrop += new System.Windows.Forms.DragEventHandler(this.FrmMain_DragDrop);
			this.listView1.DragEnter += new System.Windows.Forms.DragEventHandler(this.FrmMain_DragEnter);
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// Form1
			// 
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(784, 534);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxContent);
			this.Controls.Add(this.lbTitle);
			this.Controls.Add(this.pbCover);
			this.Controls.Add(this.listViewChapters);
			this.Menu = this.mainMenu1;
			this.Name = "Form1";
			this.Text = "MBook浏览器 [www.brinomex.example]";
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.FrmMain_DragDrop);
			this.DragEnter += new System.Windows.Forms.DragEventHandler(this.FrmMain_DragEnter);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region 方法 Main
		/// <summary>
		/// 应用程序的主入口点
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			Application.Run(new Form1(args));
		}
		#endregion
		#endregion

		#region 事件
		#region 事件 FrmMain_DragDrop
		private void FrmMain_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent("FileDrop"))
			{
				string[] files = (string[])e.Data.GetData("FileDrop");
				// 只打开拖入的第一个文件
				if (files.Length > 0)
				{
					string fileName = files[0];
					if (fileName.ToLower().EndsWith(".umd")) openUMD(fileName); else openNMD(fileName);
				}
			}
		}
		#endregion

		#region 事件 FrmMain_DragEnter
		private void FrmMain_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if (e.Data.GetDataPresent("FileDrop")) e.Effect = DragDropEffects.Copy;
		}
		#endregion

		#region 事件 listViewChapters_SelectedIndexChanged
		private void listViewChapters_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Acts only when the selected item is a UMD chapter; NMD chapter rows are plain
			// ListViewItems and are skipped.
			if (listViewChapters.SelectedIndices.Count > 0 && listViewChapters.SelectedItems[0] is UMD.Chapter)
			{
				UMD.Chapter chapter = (UMD.Chapter)listViewChapters.SelectedItems[0];
				// 内容过长时只显示前5000个字符
				textBoxContent.Text = chapter.Content.Length > 5000 ? chapter.Content.Substring(0, 5000) : chapter.Content;
				textBoxContent.SelectionLength = 0;
				checkBox1.Checked = false;
				checkBox1.Enabled = true;
			}
		}
		#endregion

		#region 事件 checkBox1_CheckedChanged
		private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
		{
			// Unticking leaves the full text shown until another chapter is selected.
			if (checkBox1.Checked && listViewChapters.SelectedIndices.Count > 0)
			{
				// openNMD disables this checkbox, so only UMD chapters reach this cast.
				UMD.Chapter chapter = (UMD.Chapter)listViewChapters.SelectedItems[0];
				textBoxContent.Text = chapter.Content;
				textBoxContent.SelectionLength = 0;
			}
		}
		#endregion

		#region 事件 菜单_文件_退出_Click
		private void 菜单_文件_退出_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion

		#region 事件 菜单_文件_打开_Click
		private void 菜单_文件_打开_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "MBook(*.umd)|*.umd;*.nmd|所有文件(*.*)|*.*";
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				if (dialog.FileName.ToLower().EndsWith(".umd")) openUMD(dialog.FileName); else openNMD(dialog.FileName);
			}
		}
		#endregion

		#region 事件 菜单_文件_注册关联_Click
		private void 菜单_文件_注册关联_Click(object sender, System.EventArgs e)
		{
			string programFiles = Environment.GetEnvironmentVariable("ProgramFiles");
			string exePath = Application.StartupPath;
			if (exePath.ToLower().StartsWith(programFiles.ToLower()))
			{
				exePath = Application.ExecutablePath;
			}
			else
			{
				// 不在程序目录下时复制到程序目录
				string installDir = string.Format("{0}\\brinomex\\ViewMBook", programFiles);
				Directory.CreateDirectory(installDir);
				// Swaps the startup folder for the install folder and keeps the file name, so
				// D:\Tools\app.exe becomes installDir\app.exe.
				exePath = Application.ExecutablePath.Replace(exePath, installDir);
				try
				{
					// An older copy is overwritten; a failed copy is ignored, and registration
					// still points at the target path.
					File.Copy(Application.ExecutablePath, exePath, true);
				}
				catch
				{
				}
			}

			// 注册UMD文件关联
			RegistryKey key = Registry.ClassesRoot.CreateSubKey(".umd");
			// The empty-named value is the key's default, which maps the extension to the umdFile
			// type key.
			key.SetValue(string.Empty, "umdFile");
			key.Close();
			key = Registry.ClassesRoot.CreateSubKey("umdFile");
			key.SetValue("", "手机电子小说文件，支持文本与图片写真。");
			RegistryKey subKey = key.CreateSubKey("DefaultIcon");
			subKey.SetValue(string.Empty, string.Format("{0},0", exePath));
			subKey.Close();
			subKey = key.CreateSubKey("Shell\\Open\\Command");
			// Quoting both the program and %1 keeps paths with spaces intact; the opened file's
			// path arrives as args[0] in the Form1(string[]) constructor.
			subKey.SetValue(string.Empty, string.Format("\"{0}\" \"%1\"", exePath));
			subKey.Close();
			key.Close();

			// 注册NMD文件关联
			key = Registry.ClassesRoot.CreateSubKey(".nmd");
			key.SetValue(string.Empty, "nmdFile");
			key.Close();
			key = Registry.ClassesRoot.CreateSubKey("nmdFile");
			key.SetValue("", "手机电子小说文件，多媒体支持混排。");
			subKey = key.CreateSubKey("DefaultIcon");
			subKey.SetValue(string.Empty, string.Format("{0},0", exePath));
			subKey.Close();
			subKey = key.CreateSubKey("Shell\\Open\\Command");
			subKey.SetValue(string.Empty, string.Format("\"{0}\" \"%1\"", exePath));
			subKey.Close();
			key.Close();
			MessageBox.Show("注册成功！");
		}
		#endregion

		#region 事件 菜单_帮助_访问网站_Click
		private void 菜单_帮助_访问网站_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.brinomex.example/soft/viewmbook.aspx");
		}
		#endregion

		#region 事件 menuItem6_Click
		private void menuItem6_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.galvevio.example");
		}
		#endregion

		#region 事件 图片_导出_Popup
		private void 图片_导出_Popup(object sender, System.EventArgs e)
		{
			// This is evaluated each time the submenu opens, and export-all needs a loaded UMD
			// picture book.
			图片_导出所有.Enabled = umdFile != null && umdFile.BookType == BookType.写真;
			图片_导出选择.Enabled = listView1.SelectedIndices.Count > 0;
		}
		#endregion

		#region 事件 图片_导出所有_Click
		private void 图片_导出所有_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				string folder = dialog.SelectedPath;
				int count = 0;
				string path;
				foreach (Image image in umdFile.MHsChapterJpg)
				{
					path = Path.Combine(folder, string.Format("{0}_{1}.jpg", umdFile.Title, count));
					image.Save(path);
					count++;
				}
				if (MessageBox.Show("成功导出" + count.ToString() + "个图片。是否打开目标目录？", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					System.Diagnostics.Process.Start(folder);
			}
		}
		#endregion

		#region 事件 图片_导出选择_Click
		private void 图片_导出选择_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				string folder = dialog.SelectedPath;
				int count = 0;
				Image image;
				string path;
				foreach (int index in listView1.SelectedIndices)
				{
					// The thumbnail index equals the picture index because openUMD added the items
					// in MHsChapterJpg order.
					image = umdFile.MHsChapterJpg[index] as Image;
					// Numbering follows the export count, not the picture index, so selecting
					// pictures 3 and 7 writes title_0.jpg and title_1.jpg.
					path = Path.Combine(folder, string.Format("{0}_{1}.jpg", umdFile.Title, count));
					image.Save(path);
					count++;
				}
				if (count > 0 && MessageBox.Show("成功导出" + count.ToString() + "个图片。是否打开目标目录？", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					System.Diagnostics.Process.Start(folder);
			}
		}
		#endregion

		#region 方法 PlayMp3
		#region 方法说明
		/// <summary>
		/// 将音频数据写入临时文件并播放
		/// </summary>
		/// <param name="index">数据序号</param>
		#endregion
		private void PlayMp3(int index)
		{
			// NMDFile.Read leaves Title unset, which formats as empty here, so the name rests on
			// the index, such as _5.mp3 in the folder named by tmp.
			string fileName = string.Format("{0}/{1}_{2}.mp3", Environment.GetEnvironmentVariable("tmp"), nmdFile.Title, index);
			if (!File.Exists(fileName))
			{
				BinaryWriter writer = new BinaryWriter(File.Create(fileName));
				writer.Write((byte[])nmdFile.Data[index - 1]);
				writer.Close();
			}
			// 关闭上一个播放的音频
			if (mp != null) mp.StopT();
			mp = new clsMCI();
			mp.FileName = fileName;
			mp.play();
		}
		#endregion

		#region 事件 textBoxContent_LinkClicked
		private void textBoxContent_LinkClicked(object sender, System.Windows.Forms.LinkClickedEventArgs e)
		{
			// Any exception, from a malformed link or from writing or playing the clip, is
			// swallowed, so a bad link does nothing.
			try
			{
				// 链接格式为 http://序号/Mp3/名称
				string link = e.LinkText;
				// Drops the seven-character scheme prefix, so a link for Ref 5 leaves 5/Mp3/name
				// and parts[0] is 5.
				link = link.Substring(7);
				string[] parts = link.Split(new char[] { '/' });
				PlayMp3(int.Parse(parts[0]));
			}
			catch
			{
			}
		}
		#endregion

		#region 事件 listView1_SelectedIndexChanged
		private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}
		#endregion
		#endregion
	}
	#endregion
}

/*
 * Drives Form1 as a user would, through constructor arguments and private event handlers called by
 * reflection, then checks the controls it fills. Books builds UMD and NMD files in fresh temp
 * folders. Boxes closes and counts message boxes, so a test can require none or exactly one. Text
 * is compared after turning \r\n into \n, so the checks do not depend on how the RichTextBox
 * stores line ends.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace _brinomex.ViewMBook.Tests
{
	/// <summary>
	/// The jobs of ../shared/jobs.md as Form1 runs them.
	/// </summary>
	public class Form1Tests
	{
		static string Label(Form1 form)
		{
			// lbTitle shows either the no-file message or the book's title and author joined by
			// '-'.
			return ((Label)Books.Get(form, "lbTitle")).Text;
		}

		static string TextBook(string folder, out string longChapter)
		{
			// This is seven characters, so the second chapter starts at byte 14 of the UTF-16
			// text.
			string first = "第一行\u2029第二行";
			// These are 1000 copies of a 6-character line: 6000 characters or 12000 bytes, and
			// 7000 characters once each separator becomes \r\n.
			longChapter = new StringBuilder().Insert(0, "一二三四五\u2029", 1000).ToString();
			byte[] text = Encoding.Unicode.GetBytes(first + longChapter);
			// The 12014 bytes are cut at 8000 into two blocks, inside the second chapter, so the
			// reader must join the blocks before it splits chapters.
			byte[] part1 = new byte[8000], part2 = new byte[text.Length - 8000];
			Array.Copy(text, part1, 8000);
			Array.Copy(text, 8000, part2, 0, part2.Length);
			longChapter = longChapter.Replace("\u2029", "\r\n");
			return Books.Umd(Path.Combine(folder, "text.umd"), 1, new string[] { "第一章", "第二章" }, new int[] { 0, first.Length * 2 },
				new byte[][] { part1, part2 }, Books.Picture(Color.Red, ImageFormat.Png));
		}

		[Fact]
		public void Job1_StartShowsNoFile()
		{
			Form1 form = new Form1(new string[0]);
			Assert.Equal("MBook浏览器 [www.brinomex.example]", form.Text);
			Assert.Equal("没有打开文件", Label(form));
		}

		[Fact]
		public void Job2_DropOpensTheFirstFile()
		{
			string longChapter;
			string path = TextBook(Books.Folder(), out longChapter);
			Form1 form = new Form1(new string[0]);
			// Two paths are dropped, and other.nmd does not exist, so the expected label shows
			// that only the first was opened.
			IDataObject data = new DataObject(DataFormats.FileDrop, new string[] { path, "other.nmd" });
			Books.Call(form, "FrmMain_DragDrop", form, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
			Assert.Equal("书名-作者", Label(form));
		}

		[Fact]
		public void Job3_TextUmdShowsChaptersAndCutsLongContent()
		{
			string longChapter;
			Form1 form = new Form1(new string[] { TextBook(Books.Folder(), out longChapter) });
			form.Show();
			ListView chapters = (ListView)Books.Get(form, "listViewChapters");
			RichTextBox content = (RichTextBox)Books.Get(form, "textBoxContent");
			Assert.Equal("书名-作者", Label(form));
			Assert.NotNull(((PictureBox)Books.Get(form, "pbCover")).Image);
			Assert.Equal(2, chapters.Items.Count);
			Assert.Equal("第一章", chapters.Items[0].Text);
			Assert.Equal("第二章", chapters.Items[1].Text);
			Assert.Equal("3 Kb", chapters.Items[1].SubItems[1].Text);
			Assert.Equal("第一行\n第二行", content.Text.Replace("\r\n", "\n"));

			// The selected long chapter shows only its first 5000 characters until checkBox1 is
			// checked; then it shows the whole chapter.
			chapters.Items[1].Selected = true;
			Assert.Equal(longChapter.Substring(0, 5000).Replace("\r\n", "\n"), content.Text.Replace("\r\n", "\n"));
			((CheckBox)Books.Get(form, "checkBox1")).Checked = true;
			Assert.Equal(longChapter.Replace("\r\n", "\n"), content.Text.Replace("\r\n", "\n"));
		}

		[Fact]
		public void Job4_PictureUmdCaptionsEachPictureWithItsChapter()
		{
			byte[][] pictures = new byte[][] {
				Books.Picture(Color.Red, ImageFormat.Jpeg, 400, 200), Books.Picture(Color.Green, ImageFormat.Jpeg), Books.Picture(Color.Blue, ImageFormat.Jpeg) };
			// For pictures the offsets are picture indices: 0 and 2 give pictures 0 and 1 the
			// first title and picture 2 the second.
			string path = Books.Umd(Path.Combine(Books.Folder(), "pictures.umd"), 2, new string[] { "甲", "乙" }, new int[] { 0, 2 }, pictures, null);
			Form1 form = new Form1(new string[] { path });
			ListView list = (ListView)Books.Get(form, "listView1");
			Assert.Equal(3, list.Items.Count);
			Assert.Equal("甲", list.Items[0].Text);
			Assert.Equal("甲", list.Items[1].Text);
			Assert.Equal("乙", list.Items[2].Text);
			// the list's pictures are at most 256 on a side, in the first picture's proportions
			Assert.Equal(new Size(256, 128), ((ImageList)Books.Get(form, "imageList1")).ImageSize);
			// no cover in the book: the first picture stands for it
			UMD.UMDFile book = (UMD.UMDFile)Books.Get(form, "umdFile");
			Assert.Same(book.MHsChapterJpg[0], ((PictureBox)Books.Get(form, "pbCover")).Image);
		}

		[Fact]
		public void Job5_NmdShowsChapterTextsAndPictures()
		{
			// A default NMDFile written by Make; the label, width and texts checked here are the
			// values this sample book gives.
			Form1 form = new Form1(new string[] { Books.Nmd(new NMD.NMDFile()) });
			Assert.Equal("未命名-SampleAuthor", Label(form));
			Assert.Equal(406, form.Width);
			Assert.Equal("测试01", ((ListView)Books.Get(form, "listViewChapters")).Items[0].Text);
			string text = ((RichTextBox)Books.Get(form, "textBoxContent")).Text;
			Assert.Contains("发动机富克拉三大件服务ieojrdjflkasdf发发wefasdf送地方we", text);
			Assert.Contains("哦撇京腔werfka；速度飞快weopjrsdfjwe 可怜见阿飞；wej", text);
		}

		[Fact]
		public void Job6_AudioLinkWritesTheMp3AndPlaysIt()
		{
			string folder = Books.Folder();
			byte[] mp3 = new byte[] { 0xFF, 0xFB, 0x90, 0x64, 1, 2, 3 };
			File.WriteAllBytes(Path.Combine(folder, "song.mp3"), mp3);
			string path = Path.Combine(folder, "audio.nmd");
			NMD.NMDFile maker = new NMD.NMDFile();
			BinaryWriter writer = new BinaryWriter(File.Create(path));
			// The header value, then a chapter region (type 160) with one audio paragraph pointing
			// at data 1, then the MP3 bytes and an index region (type 161), all built with
			// NMDFile's private writers.
			writer.Write(3685404959);
			Books.Call(maker, "WriteRegion", writer, (byte)160, "<chapter><p type=\"aud\"><name>song</name><ref>1</ref></p></chapter>");
			Books.Call(maker, "WriteMp3", writer, Path.Combine(folder, "song.mp3"));
			Books.Call(maker, "WriteRegion", writer, (byte)161, "<index><chapter>音频</chapter></index>");
			writer.Close();

			// The form writes the extracted MP3 under the folder named by tmp, so pointing tmp at
			// the test folder lets the test find 未命名_1.mp3.
			Environment.SetEnvironmentVariable("tmp", folder);
			Form1 form = new Form1(new string[] { path });
			Assert.Contains("http://1/Mp3/song", ((RichTextBox)Books.Get(form, "textBoxContent")).Text);
			// Clicking the audio link must show no box, and it writes the MP3 bytes back out
			// unchanged.
			Assert.Equal(0, Books.Boxes(delegate {
				Books.Call(form, "textBoxContent_LinkClicked", form, new LinkClickedEventArgs("http://1/Mp3/song"));
			}));
			Assert.Equal(mp3, File.ReadAllBytes(Path.Combine(folder, "未命名_1.mp3")));
			// the device the click opened plays again without an MCI error box
			clsMCI player = (clsMCI)Books.Get(form, "mp");
			Assert.Equal(0, Books.Boxes(delegate { player.play(); }));
			// a player made with its file and alias at once opens the file under that alias
			Assert.Equal(0, Books.Boxes(delegate { new clsMCI(Path.Combine(folder, "song.mp3"), "song", 0).play(); }));
		}

		[Fact]
		public void Job9_RegistrationWritesBothAssociations()
		{
			// MONO_REGISTRY_PATH moves Mono's registry store to a fresh folder, so the keys
			// checked below come from this run alone.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Books.Folder());
			Environment.SetEnvironmentVariable("ProgramFiles", Application.StartupPath);
			Form1 form = new Form1(new string[0]);
			// Registering shows exactly one box. Afterwards both extensions map to a class whose
			// open command quotes the executable and %1.
			Assert.Equal(1, Books.Boxes(delegate { Books.Call(form, "菜单_文件_注册关联_Click", form, EventArgs.Empty); }));
			string command = string.Format("\"{0}\" \"%1\"", Application.ExecutablePath);
			Assert.Equal("umdFile", Registry.ClassesRoot.OpenSubKey(".umd").GetValue(""));
			Assert.Equal(command, Registry.ClassesRoot.OpenSubKey("umdFile\\Shell\\Open\\Command").GetValue(""));
			Assert.Equal("nmdFile", Registry.ClassesRoot.OpenSubKey(".nmd").GetValue(""));
			Assert.Equal(command, Registry.ClassesRoot.OpenSubKey("nmdFile\\Shell\\Open\\Command").GetValue(""));
		}

		[Fact]
		public void Job11_ExitClosesTheWindow()
		{
			Form1 form = new Form1(new string[0]);
			form.Show();
			// The exit handler must dispose the shown form.
			Books.Call(form, "菜单_文件_退出_Click", form, EventArgs.Empty);
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void Job12_NotABookShowsTheErrorAndChangesNothing()
		{
			string path = Path.Combine(Books.Folder(), "not.umd");
			File.WriteAllText(path, "plain text, not a book");
			Form1 form = null;
			// The header check fails, and Read(string) catches the failure and shows one error
			// box; the form keeps its no-file state.
			Assert.Equal(1, Books.Boxes(delegate { form = new Form1(new string[] { path }); }));
			Assert.Equal("没有打开文件", Label(form));
			Assert.Empty(((ListView)Books.Get(form, "listViewChapters")).Items);
		}
	}
}

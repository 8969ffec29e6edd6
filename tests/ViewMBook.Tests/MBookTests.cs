/*
 * Calls the book classes directly to check the header, read-only opening, skipping of unknown NMD
 * records, a round trip through NMDFile.Make, and the NMD chapter markup and UMD chapter
 * collection.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace _brinomex.ViewMBook.Tests
{
	/// <summary>
	/// The book classes of src/MBook as the program calls them.
	/// </summary>
	public class MBookTests
	{
		[Fact]
		public void Job12_ReadersRefuseAnotherHeader()
		{
			// Neither reader accepts 1,2,3,4 as a header. Read(BinaryReader) throws instead of
			// showing a box as Read(string) does.
			byte[] bytes = new byte[] { 1, 2, 3, 4, 0x23, 0, 0 };
			Assert.Throws<ApplicationException>(delegate { new NMD.NMDFile().Read(new BinaryReader(new MemoryStream(bytes))); });
			Assert.Throws<ApplicationException>(delegate { new UMD.UMDFile().Read(new BinaryReader(new MemoryStream(bytes))); });
		}

		[Fact]
		public void Job2_ReadersOpenTheBookForReadingOnly()
		{
			string umd = Books.Umd(Path.Combine(Books.Folder(), "book.umd"), 2, new string[] { "甲" }, new int[] { 0 },
				new byte[][] { Books.Picture(Color.Red, ImageFormat.Jpeg) }, null);
			string nmd = Books.Nmd(new NMD.NMDFile());
			// another reader shares each file for reading only, as a read-only file or medium does
			using (new FileStream(umd, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (new FileStream(nmd, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				// Both readers open the file with FileAccess.Read, whose default sharing lets them
				// coexist with the read-only handles held open above.
				Assert.True(new UMD.UMDFile().Read(umd));
				Assert.True(new NMD.NMDFile().Read(nmd));
			}
		}

		[Fact]
		public void Job5_NmdReaderSkipsTheMetadataItDoesNotKeep()
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(3685404959);
			// Each record is a '%' marker (Write(char) emits one byte in the default UTF-8
			// encoding), a type byte, a 2-byte length and 4 data bytes. Types 90, 0xF1 and 99 must
			// be skipped whole so that the type-2 author record after them is read.
			foreach (byte type in new byte[] { 90, 0xF1, 99 })
			{
				writer.Write('%'); writer.Write(type); writer.Write((short)4); writer.Write(new byte[] { 1, 2, 3, 4 });
			}
			writer.Write('%'); writer.Write((byte)2); writer.Write((short)4); writer.Write(System.Text.Encoding.Unicode.GetBytes("作者"));
			stream.Position = 0;
			NMD.NMDFile book = new NMD.NMDFile();
			book.Read(new BinaryReader(stream));
			Assert.Equal("作者", book.Author);
		}

		[Fact]
		public void Job13_MakeWritesABookThatReadsBack()
		{
			NMD.NMDFile made = new NMD.NMDFile();
			made.Title = "标题";
			made.Author = "作者";
			string path = Books.Nmd(made);

			NMD.NMDFile book = new NMD.NMDFile();
			Assert.True(book.Read(path));
			Assert.Equal("标题", book.Title);
			Assert.Equal("作者", book.Author);
			// Make's sample book has two text items, four data items of which the last is an
			// image, and one chapter of six paragraphs.
			Assert.Equal(2, book.txtData.Count);
			Assert.Equal(4, book.Data.Count);
			Assert.IsAssignableFrom<Image>(book.Data[3]);
			NMD.Chapter chapter = (NMD.Chapter)Assert.Single(book.Chapters);
			Assert.Equal("测试01", chapter.Name);
			Assert.Equal(6, chapter.Count);
			Assert.Equal(NMD.ParagraphType.pic, chapter[0].Type);
			Assert.Equal("haibao_1", chapter[0].Name);
			Assert.Equal(NMD.ParagraphType.adv, chapter[1].Type);
			Assert.Equal(0, chapter[1].Ref);
			Assert.Equal(NMD.ParagraphType.txt, chapter[5].Type);
			Assert.Equal(2, chapter[5].Ref);
		}

		[Fact]
		public void Job14_ChapterMarkupParsesAndWritesBack()
		{
			// The markup holds a txt paragraph with no name, an aud paragraph with both name and
			// ref, and an adv paragraph with no ref.
			NMD.Chapter chapter = new NMD.Chapter("<chapter><p type=\"txt\"><ref>1</ref></p><p type=\"aud\"><name>歌</name><ref>3</ref></p><p type=\"adv\"><name>广告</name></p></chapter>");
			Assert.Equal(3, chapter.Count);
			Assert.Equal(NMD.ParagraphType.txt, chapter[0].Type);
			Assert.Null(chapter[0].Name);
			Assert.Equal(1, chapter[0].Ref);
			Assert.Equal(NMD.ParagraphType.aud, chapter[1].Type);
			Assert.Equal("歌", chapter[1].Name);
			Assert.Equal(3, chapter[1].Ref);
			// When written back, a missing name becomes an empty name element, while a missing ref
			// is left out.
			Assert.Equal("<chapter><p type=\"txt\"><name></name><ref>1</ref></p><p type=\"aud\"><name>歌</name><ref>3</ref></p><p type=\"adv\"><name>广告</name></p></chapter>",
				chapter.ToString());
		}

		[Fact]
		public void Job15_ChapterCollectionKeepsOrderAndFindsByTitle()
		{
			// Chapters are found by title. Insert shifts the later ones, IndexOf gives -1 for a
			// title that is not present, and removing a missing title changes nothing.
			UMD.ChapterCollection chapters = new UMD.ChapterCollection();
			chapters.Add(new UMD.Chapter("一", "a"));
			chapters.Add(new UMD.Chapter("三", "c"));
			chapters.Insert(1, new UMD.Chapter("二", "b"));
			Assert.Equal(1, chapters.IndexOf("二"));
			Assert.Equal("c", chapters[2].Content);
			chapters.Remove("一");
			chapters.Remove("无");
			Assert.Equal(2, chapters.Count);
			Assert.Equal("二", chapters[0].Text);
			Assert.Equal(-1, chapters.IndexOf("一"));
		}
	}
}

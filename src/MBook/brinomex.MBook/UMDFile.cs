/*
 * Parses a UMD book: after a fixed 4-byte header come '#' records, which set metadata or name the
 * kind of the next data block, and '$' blocks read according to that last record type. Text books
 * have their zlib blocks inflated into one buffer, then cut into Chapter objects at the byte
 * offsets of the 0x83 block and titled from the 0x84 block; picture books keep each content block
 * as an Image. Read(string) turns any parse failure into an error box and a false result.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace _brinomex.ViewMBook.UMD
{
	#region 类 UMDFile
	#region 类说明
	/// <summary>
	/// UMD文件读取实现类（文字与写真）
	/// </summary>
	#endregion
	public class UMDFile
	{
		#region 变量
		private string title = string.Empty;
		private string author = string.Empty;
		private BookType bookType = BookType.文字;
		private Image cover;
		private ChapterCollection chapters = new ChapterCollection();
		/// <summary>
		/// 写真的图片
		/// </summary>
		private ArrayList mhsChapterJpg = new ArrayList();
		/// <summary>
		/// 章节标题
		/// </summary>
		private ArrayList mhsChapterStr = new ArrayList();
		/// <summary>
		/// 章节偏移：文字为字节偏移，写真为图片序号
		/// </summary>
		private ArrayList mhiChapterOff = new ArrayList();
		#endregion

		#region 属性
		public string Title
		{
			get
			{
				return title;
			}
		}

		public string Author
		{
			get
			{
				return author;
			}
		}

		public BookType BookType
		{
			get
			{
				return bookType;
			}
		}

		public Image Cover
		{
			get
			{
				return cover;
			}
		}

		public ChapterCollection Chapters
		{
			get
			{
				return chapters;
			}
		}

		public ArrayList MHsChapterJpg
		{
			get
			{
				return mhsChapterJpg;
			}
		}

		public ArrayList MHsChapterStr
		{
			get
			{
				return mhsChapterStr;
			}
		}

		public ArrayList MHiChapterOff
		{
			get
			{
				return mhiChapterOff;
			}
		}
		#endregion

		#region 方法
		#region 方法 Read(string file)
		/// <summary>
		/// 读UMD格式
		/// </summary>
		/// <param name="file">文件名</param>
		public bool Read(string file)
		{
			bool ret = false;
			BinaryReader reader = new BinaryReader(new FileStream(file, FileMode.Open, FileAccess.Read));
			try
			{
				Read(reader);
				ret = true;
			}
			catch
			{
				MessageBox.Show("文件格式错误或者不能识别！","MBook浏览器 [www.brinomex.example]",MessageBoxButtons.OK,MessageBoxIcon.Error);
				ret = false;
			}
			// Reached on both paths, because the catch takes every exception.
			reader.Close();
			return ret;
		}
		#endregion

		#region 方法 Read(BinaryReader reader)
		public void Read(BinaryReader reader)
		{
			if (reader.ReadUInt32() != 0xDE9A9B89)
				throw new ApplicationException("Wrong header");
			MemoryStream text = new MemoryStream();
			// 上一个节的类型，决定其后数据块的含义
			int section = 0;
			byte[] data;
			while (reader.BaseStream.Position < reader.BaseStream.Length)
			{
				switch (reader.ReadByte())
				{
					case 0x23: // '#' 节
						section = reader.ReadUInt16();
						reader.ReadByte();
						// The length byte counts the 5 header bytes as well, so a 4-byte title
						// arrives with a length of 9.
						data = reader.ReadBytes(reader.ReadByte() - 5);
						switch (section)
						{
							case 0x01:
								// The kind is stored one above the enum value; the tests write 1
								// for a text book and 2 for a picture book.
								bookType = (BookType)(data[0] - 1);
								break;
							case 0x02:
								title = Encoding.Unicode.GetString(data);
								break;
							case 0x03:
								author = Encoding.Unicode.GetString(data);
								break;
						}
						break;
					case 0x24: // '$' 数据块
						reader.ReadUInt32();
						// This length counts the 9 header bytes as well.
						data = reader.ReadBytes((int)reader.ReadUInt32() - 9);
						switch (section)
						{
							case 0x81:
							case 0x87:
								break;
							case 0x82:
								cover = Image.FromStream(new MemoryStream(data));
								break;
							case 0x83:
								// Trailing bytes too few to make a whole 32-bit value are ignored.
								for (int i = 0; i + 4 <= data.Length; i += 4) mhiChapterOff.Add(BitConverter.ToInt32(data, i));
								break;
							case 0x84:
								// Each title is a byte count followed by that many UTF-16 bytes,
								// so a one-character title takes 3 bytes in all.
								for (int i = 0; i < data.Length; i += data[i] + 1) mhsChapterStr.Add(Encoding.Unicode.GetString(data, i + 1, data[i]));
								break;
							default:
								// 内容块：文字为zlib压缩的文本，写真为整张图片
								if (bookType == BookType.文字) Inflate(data, text);
								else mhsChapterJpg.Add(Image.FromStream(new MemoryStream(data)));
								break;
						}
						// Each record gives a type to one block only; a block with no record just
						// before it falls to the content case.
						section = 0;
						break;
					default:
						throw new ApplicationException("Wrong record");
				}
			}
			if (bookType != BookType.文字) return;

			// 按章节偏移切分文本
			byte[] bytes = text.ToArray();
			for (int i = 0; i < mhiChapterOff.Count; i++)
			{
				int start = (int)mhiChapterOff[i];
				// Offsets 0 and 14 over 12014 bytes give chapters 0–14 and 14–12014. Decoding the
				// joined buffer lets a block boundary fall inside a character. Each offset needs a
				// title at its index, or the lookup throws.
				int end = i + 1 < mhiChapterOff.Count ? (int)mhiChapterOff[i + 1] : bytes.Length;
				string content = Encoding.Unicode.GetString(bytes, start, end - start).Replace("\u2029", "\r\n");
				chapters.Add(new Chapter((string)mhsChapterStr[i], content));
			}
		}
		#endregion

		#region 方法 Inflate
		/// <summary>
		/// 解压zlib数据块并追加到输出
		/// </summary>
		private static void Inflate(byte[] data, MemoryStream output)
		{
			// Each block is its own zlib stream. The loop also stops when a call yields nothing,
			// which happens once the input is used up.
			Inflater inflater = new Inflater();
			inflater.SetInput(data);
			byte[] chunk = new byte[32768];
			while (!inflater.IsFinished)
			{
				int count = inflater.Inflate(chunk);
				if (count == 0)
					break;
				output.Write(chunk, 0, count);
			}
		}
		#endregion
		#endregion
	}
	#endregion
}

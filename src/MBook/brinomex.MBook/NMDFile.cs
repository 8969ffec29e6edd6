/*
 * Writes and reads a binary book container made of tagged records after a fixed 32-bit header.
 * Make emits '%' metadata records (marker, id byte, 16-bit byte length, UTF-16 text), '$' image or
 * audio blobs and '#' zlib-compressed text regions. Read checks the header and loops ReadRegion
 * until an unrecognised marker or the end of the stream. Metadata overwrites the public string
 * fields, blobs go into Data, and each decompressed region is routed by 解析区域 into Chapters,
 * chapter names or txtData. Chapter names are applied by position, so an index region only names
 * chapters whose regions came before it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Text;
using System.Collections;
using System.ComponentModel;
using ICSharpCode.SharpZipLib.Zip.Compression;


namespace _brinomex.ViewMBook.NMD
{ 
	//NMD Format
	public class NMDFile
	{
		/// <summary>
		/// Holds Image objects from '$' type 0xA0 records and raw byte arrays from type 2 records,
		/// in file order.
		/// </summary>
		public ArrayList Data
		{ 
			get 
			{ 
				return data;
			}
		}
		private ArrayList data = new ArrayList();
		/// <summary>
		/// Chapter objects from '#' regions that start with "&lt;chapter&gt;", in file order; 解析索引
		/// names them by position.
		/// </summary>
		public ArrayList Chapters = new ArrayList();
		/// <summary>
		/// Decompressed regions that start with neither "&lt;chapter&gt;" nor "&lt;index&gt;", in
		/// file order.
		/// </summary>
		public ArrayList txtData=new ArrayList();
		

		/// <summary>
		/// Set to UTF-16 little-endian in the constructor and used by ReadStr and ReadZipStr,
		/// matching the Encoding.Unicode bytes Make writes.
		/// </summary>
		private Encoding encoding;
	    /// <summary>
	    /// Defaults are written by Make and replaced by ReadRegion when the matching '%' record is
	    /// read; GID and the date and time fields are fixed when the object is created.
	    /// </summary>
	    public string Title= "未命名";
		public string Author = "SampleAuthor";
		public string Context = "吐血推荐";
		public string Publisher = "请输入出版社";
		public string PDate = DateTime.Now.ToShortDateString();
		public string ISBN = "请输入ISBN";
		public string 语言 = "Chinese"; 
		public string 类别 = "请输入类别"; 
		public string 语言编码版本 = "32";
		public string 制作软件名称 = "ViewMBook";
		public string 软件版本 = "v1.3";
		public string 语言编码 = "Unicode";
		public string 版本= "1.0";
		public string GID = Guid.NewGuid().ToString().ToUpper();
		public string 日期2 = DateTime.Now.ToShortDateString();
		public string 时间2 = DateTime.Now.ToShortTimeString();
		public string 日期3 = DateTime.Now.ToShortDateString();
		public string 时间3 = DateTime.Now.ToShortTimeString();
		public string 软件名称="E游未尽";
		
		public NMDFile()	
		{
			encoding = Encoding.Unicode;
		}

		/// <summary>
		/// 制作 NMD
		/// </summary>
		/// <param name="file">文件名</param>
		public void Make(string file)
		{
									
			// File.Create replaces any existing file of that name.
			BinaryWriter writer = new BinaryWriter(File.Create(file));
			Make(writer);
			writer.Close();

		}
		private void Make(BinaryWriter writer)
		{
			#region 写注释
			// Read rejects a file unless its first UInt32 equals this value.
			writer.Write(3685404959); //头
			//Title
			writer.Write('%');
			writer.Write((byte)1);
			writer.Write((short)(Title.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(Title));
			//Author
			writer.Write('%');
			writer.Write((byte)2);
			writer.Write((short)(Author.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(Author)); 
			//Publisher
			writer.Write('%');
			writer.Write((byte)3);
			writer.Write((short)(Publisher.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(Publisher)); 
			//PDate
			writer.Write('%');
			writer.Write((byte)4);
			writer.Write((short)(PDate.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(PDate)); 
			//ISBN
			writer.Write('%');
			writer.Write((byte)5);
			writer.Write((short)(ISBN.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(ISBN)); 
			//类别
			writer.Write('%');
			writer.Write((byte)6);
			writer.Write((short)(类别.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(类别)); 
			//语言
			writer.Write('%');
			writer.Write((byte)7);
			writer.Write((short)(语言.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(语言)); 

			//8 语言编码版本32
			writer.Write('%');
			writer.Write((byte)8);
			// Record 8 carries a fixed 32-byte block rather than encoded text; ReadRegion skips it
			// by its length.
			writer.Write((short)(32)); 
			writer.Write(new byte[32]{90,60,191,193,167,182,128,145,198,239,115,71,245,39,165,168,118,79,207,46,136,212,173,76,62,238,127,202,179,239,125,143});
			
	

			//81 软件名称
			writer.Write('%');
			writer.Write((byte)81);
			writer.Write((short)(软件名称.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(软件名称)); 
			//82 日期2
			writer.Write('%');
			writer.Write((byte)82);
			writer.Write((short)(日期2.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(日期2)); 
			//83 时间2
			writer.Write('%');
			writer.Write((byte)83);
			writer.Write((short)(时间2.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(时间2)); 
			//84 日期3
			writer.Write('%');
			writer.Write((byte)84);
			writer.Write((short)(日期3.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(日期3)); 
			//85 时间3
			writer.Write('%');
			writer.Write((byte)85);
			writer.Write((short)(时间3.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(时间3)); 
			//86 内容简介
			writer.Write('%');
			writer.Write((byte)86);
			writer.Write((short)(Context.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(Context)); 
			//87 版本
			writer.Write('%');
			writer.Write((byte)87);
			writer.Write((short)(版本.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(版本)); 
			//88 ID
			writer.Write('%');
			writer.Write((byte)88);
			writer.Write((short)(GID.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(GID)); 
			//89 制作软件名称
			writer.Write('%');
			writer.Write((byte)89);
			writer.Write((short)(制作软件名称.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(制作软件名称)); 
			//96 软件版本
			writer.Write('%');
			writer.Write((byte)96);
			writer.Write((short)(软件版本.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(软件版本)); 
			//97 语言编码
			writer.Write('%');
			writer.Write((byte)97);
			writer.Write((short)(语言编码.Length*2));
			writer.Write(System.Text.Encoding.Unicode.GetBytes(语言编码)); 
			//98 软件编码版本32
			writer.Write('%');
			writer.Write((byte)98);
			writer.Write((short)(语言编码版本.Length*2)); 
			writer.Write(System.Text.Encoding.Unicode.GetBytes(语言编码版本));

			#endregion

			#region 书 index
			// Read turns this region into a Chapter through 解析区域; the 162 regions do not start
			// with a tag and land in txtData, and the 161 index region comes last so its name
			// applies to the chapter already read.
			WriteRegion(writer, 160,"<chapter><p type=\"pic\"><name>haibao_1</name><ref>1</ref></p><p type=\"adv\"><name>完美视听享受  尽在掌上书院</name></p><p type=\"pic\"><name>haibao_2</name><ref>2</ref></p><p type=\"txt\"><ref>1</ref></p><p type=\"pic\"><name>haibao_3</name><ref>3</ref></p><p type=\"txt\"><ref>2</ref></p></chapter>");
			WriteJpg(writer,"c:\\1.jpg"); 
			WriteJpg(writer,"c:\\2.jpg"); 
			WriteJpg(writer,"c:\\3.jpg"); 
			WriteJpg(writer,"c:\\0.jpg"); 
			WriteRegion(writer, 162,"发动机富克拉三大件服务ieojrdjflkasdf发发wefasdf送地方we");
			WriteRegion(writer, 162,"哦撇京腔werfka；速度飞快weopjrsdfjwe 可怜见阿飞；wej");
			this.WriteRegion(writer,161,"<index><chapter>测试01</chapter></index>");
			#endregion
 

		}

		/// <summary>
		/// Audio record layout: '$', type 2, a random 16-bit value that ReadRegion reads and
		/// discards, the Int32 byte length, then the file bytes unchanged; ReadRegion stores those
		/// bytes in Data.
		/// </summary>
		private void WriteMp3(BinaryWriter writer,string mp3file)
		{
			Random rnd =new Random();
			writer.Write('$');
			writer.Write((byte)0x2);
			writer.Write((short)rnd.Next(4095));
			BinaryReader reader = new BinaryReader(File.OpenRead(mp3file));
			writer.Write((Int32)reader.BaseStream.Length);
			writer.Write(reader.ReadBytes((Int32)reader.BaseStream.Length));
			reader.Close();


		}
		/// <summary>
		/// 写JPG文件
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="jpgfile">jpg文件名</param>
		private void WriteJpg(BinaryWriter writer,string jpgfile)
		{
			// Same layout as WriteMp3 with type 0xA0; on reading, the bytes are decoded into an
			// Image with Image.FromStream.
			Random rnd =new Random();
			writer.Write('$');
			writer.Write((byte)0xA0);
			writer.Write((short)rnd.Next(4095));
			BinaryReader reader =new BinaryReader(File.OpenRead(jpgfile));
			writer.Write((Int32)reader.BaseStream.Length);
			writer.Write(reader.ReadBytes((Int32)reader.BaseStream.Length));
			reader.Close();
		}

		/// <summary>
		/// 写入文字
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="type"></param>
		/// <param name="str"></param>
		private void WriteRegion(BinaryWriter writer, Byte type, String str)
		{ 
			// Layout: '#', type, for type 162 only a random 16-bit value, then Int32 compressed
			// length, Int32 uncompressed byte length and the compressed bytes. ReadRegion expects
			// the extra 16-bit value exactly for 162, so the two must agree.
			Random rnd =new Random();
			writer.Write('#');
			writer.Write(type);
			if (type == 162) writer.Write((ushort)rnd.Next(4095));

			byte[] input = Encoding.Unicode.GetBytes(str);

			byte[] buffer = new byte[32768];

			// Passing false keeps the zlib header and trailer; ReadZipStr skips the 2-byte header
			// and inflates the rest as raw deflate.
			Deflater deflater = new Deflater(Deflater.BEST_COMPRESSION, false);

			deflater.SetInput(input);
			deflater.Finish();
			// A single Deflate call after Finish writes into buffer, and TotalOut tells how many
			// of its bytes are compressed output to copy into tmp.
			deflater.Deflate(buffer);

			byte[] tmp = new byte[deflater.TotalOut];

			Array.Copy(buffer, 0, tmp, 0, tmp.Length);

			writer.Write((Int32)deflater.TotalOut);
			// input.Length is the byte count, not the character count, e.g. "AB" gives 4;
			// ReadZipStr uses it as the decompression target.
			writer.Write(input.Length);
			writer.Write(tmp);

		}

		/// <summary>
		/// 读NMD格式
		/// </summary>
		/// <param name="file"></param>
		public bool Read(string file)
		{
			// Any exception from the header check or from a record, including a truncated stream,
			// is shown as an error box and becomes false; fields and lists keep whatever was read
			// before the failure.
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
			reader.Close();
			return ret;
		}
		public void Read(BinaryReader reader)
		{ 
			uint headerCode;
			
			headerCode = reader.ReadUInt32();

			// Throws before any record is read, so the caller's catch reports the file as
			// unreadable.
			if (headerCode != 3685404959)
				throw new ApplicationException("Wrong header");
			// 循环读直到结束
			do 
			{
			} while (ReadRegion(reader) && reader.BaseStream.Position <reader.BaseStream.Length);
		}

		private bool ReadRegion(BinaryReader reader)
		{
			byte type;
			int  length;
			int  length2;
			string value=string.Empty;

			// Marker and id byte come first in every record; '%' then has an unsigned 16-bit
			// length, '$' a 16-bit value that is discarded, and '#' a layout that depends on the
			// type.
			char start = reader.ReadChar();
			type = reader.ReadByte();
			if (start=='%')
			{ 
				length = reader.ReadUInt16();
				switch(type)
				{ 
					case 1:
						this.Title = ReadStr(reader,length);
						break;
					case 2:
						this.Author = ReadStr(reader,length);
						break;
					case 3:
						this.Publisher =ReadStr(reader,length);
						break;
					case 4:
						this.PDate =ReadStr(reader,length);
						break;
					case 5:
						this.ISBN =ReadStr(reader,length);
						break;
					case 6:
						this.类别=ReadStr(reader,length);
						break;
					case 7:
						this.语言=ReadStr(reader,length);
						break;
					// Id 8 and any unlisted id are skipped by their length so the next record
					// starts in the right place.
					case 8 ://语言编码32
						
						reader.ReadBytes(length);
						break;
					case 81:
						this.软件名称=ReadStr(reader,length);
						break;
					case 82:
						this.日期2=ReadStr(reader,length);
						break;
					case 83:
						this.时间2=ReadStr(reader,length);
						break;
					case 84:
						this.日期3=ReadStr(reader,length);
						break;
					case 85:
						this.时间3=ReadStr(reader,length);
						break;
					case 86:
						this.Context=ReadStr(reader,length);
						break;
					case 87:
						this.版本=ReadStr(reader,length);
						break;
					case 88:
						this.GID=ReadStr(reader,length);
						break;
					case 89:
						this.制作软件名称=ReadStr(reader,length);
						break;
					case 96:
						this.软件版本=ReadStr(reader,length);
						break;
					case 97:
						this.语言编码=ReadStr(reader,length);
						break;
					case 98:
						this.语言编码版本=ReadStr(reader,length);
						break;
					case 0xF1:
					case 90:
					case 91:
					case 92:
					case 93:
					case 94:
					case 95:
					default:
						reader.ReadBytes(length);
						break;
				}
				return true;
			}
			else
			if (start=='$')
			{ 
				switch(type)
				{ 
					case 2:  //mp3
						reader.ReadInt16();
						length = reader.ReadInt32();   //dword 数据长度
						data.Add(ReadBlock(reader, length));  //dword
						break;
					case 0xA0: //jpg
						reader.ReadInt16(); //word 0000
						length = reader.ReadInt32(); //dword 数据长度
						// The blob is wrapped in a MemoryStream and decoded; bytes that are not a
						// valid image make Image.FromStream throw, which ends Read with false.
						data.Add(Image.FromStream(new MemoryStream(ReadBlock(reader, length))));
						break;
				}
				return true;
			}
			else 
				if (start=='#')
			{ 
				switch(type)
				{ 
					// Types 160 and 161 have no extra 16-bit value before the lengths; 162 does,
					// matching WriteRegion.
					case 160:
					case 161:
						length = reader.ReadInt32(); //dword
						length2 = reader.ReadInt32(); //dword
						value = ReadZipStr(reader, length,length2);
						解析区域(value);
						break;
					case 162:
						reader.ReadInt16();	//word 
						length = reader.ReadInt32(); //dword 数据长度
						length2 = reader.ReadInt32(); //dword
						value = ReadZipStr(reader,length,length2);
						解析区域(value);
						break;
				}
				return true;

			}
			else
				return false;
		}

		/// <summary>
		/// length counts the compressed bytes including the 2-byte zlib header skipped here;
		/// length2 is the expected decompressed byte count. Output is inflated in chunks of at most
		/// 4096 bytes, never asking for more than remains of length2, and stops early if the
		/// inflater finishes or yields nothing. Example: length2 of 10000 gives requests of 4096,
		/// 4096 and 1808.
		/// </summary>
		private string ReadZipStr(BinaryReader reader, int length,int length2)
		{
			if (length2 < 0)
				throw new ArgumentOutOfRangeException("length2");

			reader.BaseStream.Seek(2,SeekOrigin.Current);
			byte[] buf2 = ReadBlock(reader, length-2);

			Inflater decompresser = new Inflater(true);
			decompresser.SetInput(buf2);
			MemoryStream output = new MemoryStream();
			byte[] chunk = new byte[4096];
			while (output.Length < length2 && !decompresser.IsFinished)
			{
				int count = decompresser.Inflate(chunk, 0, (int)Math.Min(chunk.Length, length2 - output.Length));
				if (count == 0)
					break;
				output.Write(chunk, 0, count);
			}
			// GetBuffer may be longer than the data written, so only output.Length bytes are
			// decoded.
			return encoding.GetString(output.GetBuffer(),0,(int)output.Length);
		}

		/// <summary>
		/// Never reads past the end: with 10 bytes left and length 100 it returns 10 bytes; a
		/// negative length throws.
		/// </summary>
		private static byte[] ReadBlock(BinaryReader reader, int length)
		{
			if (length < 0)
				throw new ArgumentOutOfRangeException("length");
			long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
			return reader.ReadBytes((int)Math.Min(length, Math.Max(remaining, 0)));
		}

		/// <summary>
		/// Decodes length bytes as UTF-16; if the stream ends early, the shorter array is decoded.
		/// </summary>
		private string ReadStr(BinaryReader reader, int length)
		{ 
			byte[] buf = reader.ReadBytes(length);
			return encoding.GetString(buf,0,buf.Length);
		}

		private string getChapter()
		{
			return "";
		}
		/// <summary>
		/// Builds the same &lt;index&gt;&lt;chapter&gt;name&lt;/chapter&gt;...&lt;/index&gt; shape
		/// that 解析索引 reads, one entry per chapter in list order.
		/// </summary>
		private string getindex()
		{
			string str = string.Empty;
			foreach (Chapter item in Chapters)
			{ 
				str +=string.Format("<chapter>{0}</chapter>",item.Name);
			}
			str = "<index>"+str+"</index>";
			return str;
		}

		
		/// <summary>
		/// Routes by prefix: "&lt;chapter&gt;" becomes a new Chapter, "&lt;index&gt;" renames
		/// existing chapters, anything else is kept as plain text in txtData.
		/// </summary>
		private void 解析区域(string v)
		{
			if (v.StartsWith("<chapter>"))
				Chapters.Add(new Chapter(v));
			else
				if (v.StartsWith("<index>"))
				解析索引(v);
			else
				txtData.Add(v);
		}
		/// <summary>
		/// Walks each "&lt;chapter&gt;" entry, skips its 9 characters and takes the text up to the
		/// next "&lt;/". For "&lt;index&gt;&lt;chapter&gt;测试01&lt;/chapter&gt;&lt;/index&gt;" the
		/// entry starts at 7, the name runs from 16 up to 20 and becomes Chapters[0].Name.
		/// </summary>
		private void 解析索引(string v)
		{
			int i=0;
			int m = v.IndexOf("<chapter>");
			int n=0;
			while (m>0)
			{ 
				m = m+9;
				 n = v.IndexOf("</",m);
				string value=v.Substring(m,n-m);
				// Names beyond the number of chapters already read are dropped.
				if (i<Chapters.Count)
				{
					(Chapters[i] as Chapter).Name = value;
				}
				m = v.IndexOf("<chapter>",n);
				i++;
			}
		}
	}

	//段落
	public class Paragraph
	{ 
		/// <summary>
		/// These back the properties filled by 解析; _ref stays 0 when the markup has no &lt;ref&gt;,
		/// which makes ToString omit it.
		/// </summary>
		private ParagraphType _type;
		private string _name;
		private int _ref = 0;
		public Paragraph(){}
		public Paragraph(string v)
		{ 
			解析(v);
		}

		public ParagraphType Type
		{ 
			get 
			{ 
				return _type;
			}
			set 
			{ 
				_type=value;
			}
		}

		public string Name
		{ 
			get 
			{ 
				return _name;
			}
			set 
			{ 
				_name=value;
			}
		}

		public int Ref
		{ 
			get 
			{ 
				return _ref;
			}
			set 
			{ 
				_ref=value;
			}
		}
		/// <summary>
		/// Expects the inside of a &lt;p&gt; tag as Chapter passes it; a type value that does not
		/// parse as ParagraphType makes ConvertFrom throw. Non-txt types then read &lt;name&gt;,
		/// and every type reads &lt;ref&gt; if one follows. Example:
		/// type="pic"&gt;&lt;name&gt;haibao_1&lt;/name&gt;&lt;ref&gt;1&lt;/ref&gt; gives pic,
		/// haibao_1, 1; type="txt"&gt;&lt;ref&gt;2&lt;/ref&gt; gives txt, no name, 2.
		/// </summary>
		public void 解析(string v)
		{ 
			int m = v.IndexOf("type=\"")+6;
			int n=v.IndexOf("\"",m);
			string str=v.Substring(m,n-m);

			TypeConverter tc = new EnumConverter(typeof(ParagraphType));
			Type = (ParagraphType)tc.ConvertFrom(str);

			if ( Type != ParagraphType.txt)
			{ 
			    m=v.IndexOf("<name>",n)+6;
				n=v.IndexOf("</",m);
				Name=v.Substring(m,n-m);
			}
			m = v.IndexOf("<ref>",n);
			if (m>0)
			{ 
				m+=5;
				n=v.IndexOf("</",m);
				Ref = int.Parse(v.Substring(m,n-m));
			}

		}

		/// <summary>
		/// Writes &lt;ref&gt; only when Ref is positive; &lt;name&gt; is always written, empty for
		/// a txt paragraph parsed without one. Example: pic, haibao_1, 1 gives &lt;p
		/// type="pic"&gt;&lt;name&gt;haibao_1&lt;/name&gt;&lt;ref&gt;1&lt;/ref&gt;&lt;/p&gt;.
		/// </summary>
		public override string ToString()
		{
			if (_ref >0)
				return string.Format("<p type=\"{0}\"><name>{1}</name><ref>{2}</ref></p>",Type,Name,Ref);
			else
				return string.Format("<p type=\"{0}\"><name>{1}</name></p>",Type,Name);
		}

	}

}

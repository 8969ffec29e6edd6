/*
 * Reads and writes a chunked binary book format made of a header, five metadata records, a chapter
 * table of typed paragraphs, and a list of data blocks. Paragraphs point into the data list by
 * number through Ref, and Form1 resolves those numbers against Data when it renders. Read rebuilds
 * cha and data from a file, while Make writes the cha and data that callers fill through
 * AddChapter and AddData. Slot 0 of data stays empty on both sides: Read stores null there and
 * Make starts writing at index 1.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace _brinomex.ViewMBook.NMD
{
	#region 类 NMDFile
	#region 类说明
	/// <summary>
	/// NMD文件获取与管理实现类
	/// </summary>
	#endregion
	public class NMDFile
	{
		#region 构造函数
		/// <summary>
		/// Field initializers give data one empty slot and leave cha and txtData empty, so the
		/// first item passed to AddData lands at index 1.
		/// </summary>
		public NMDFile()
		{}
		#endregion

        #region 函数
        #region 函数 AddChapter(Chapter chapter)
        #region 函数说明
        /// <summary>
		/// 添加段落
		/// </summary>
		/// <param name="chapter"></param>
		#endregion
        public void AddChapter(Chapter chapter)
        {
            // Each call copies the array into a new one that is a single element longer.
            Array.Resize(ref cha, cha.Length + 1);
            cha[cha.Length - 1] = chapter;
        }
        #endregion

        #region 函数 AddData(object obj)
        #region 函数说明
		/// <summary>
		/// 添加图片或句子
		/// </summary>
		/// <param name="obj"></param>
        #endregion
		public void AddData(object obj)
        {
            // Because data starts with one empty slot, the first added object gets index 1, which
            // matches the numbering Read uses and the count Make writes.
            Array.Resize(ref data, data.Length + 1);
            data[data.Length - 1] = obj;
        }	
        #endregion

        #region 函数 get(long index)
        #region 函数说明
		/// <summary>
		/// 获取文本或句子
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
        #endregion
		public byte[] get(long index)
        {
			//	获取超过文本段落范围的数据时，加大rtf数组来适应
			if (index >= txtData.Length) Array.Resize(ref txtData, (int)(index + 1));
            // Slots created by the resize are null, so an index past the old end returns null.
            return (byte[])txtData[index];
        }	
        #endregion

        #region 函数 Make(string fileName)
        #region 函数说明
		/// <summary>
		/// 生成NMD文件
		/// </summary>
		/// <param name="fileName">源文件名</param>
        #endregion
		public void Make(string fileName)
        {
			// 新建文件流
            FileStream stream = File.Create(fileName);
			// 以文件流新建一个二进制写入器
            BinaryWriter writer = new BinaryWriter(stream);
			// 写入信息块
			// 写入信息块头部信息
            writer.Write(0x64646D6E);
            writer.Write(0x766E7200);
            
            writer.Write(0);        // 文件头 (4字节)
            writer.Write(0);        // 整体加密 (4字节)
			// 写入小说标题
			// 副标题
			// 简介
			// 作者
            for (int i = 0; i < 5; i++)
            {
                // The loop writes five records with every field zero, so no title, author or other
                // metadata is stored.
                writer.Write(0);    // NM类型长度 (4字节)
                writer.Write(0);    // NM类型 (4字节)
                writer.Write(0);    // 扩展类型 (4字节)
                writer.Write(0);    // 编码标志 (4字节)
                writer.Write(0);    // 长度 (8字节)
			}			
			// 写入章节列表
            writer.Write(0x5F6C6863); // chl_
            writer.Write(0x72617400); // 'tar'<0x00>
            writer.Write(0);          // 结构块长度
            writer.Write(cha.Length); // 章节数

            writer.Write(0);
            
			// 写入数据列表
            writer.Write(0x5F646964); // did_
            writer.Write(0x6E617300); // 'nas'<0x00>
            writer.Write(0);        // 结构块长度
            // data.Length counts the empty slot 0, so three added items give 4, and Read then
            // loads blocks into slots 1 to 3.
            writer.Write(data.Length); // 计数

            writer.Write(0);        // 内容长度(4字节)
            
			// 写入内容块
            writer.Write(0x00746D63); // 'txt'<0> 

            writer.Write(0);        // 文件长度

			// Each chapter record is six 32-bit words followed by the UTF-16 name bytes, the same
			// order Read parses at the start of each chapter.
			foreach (Chapter chap in cha)
			{
				// 大
				writer.Write(chap.Name.Length);
				writer.Write(0);
				writer.Write(0x84530000);
				writer.Write(0x00000100);
				
				// Stored as the byte length plus 2, and Read subtracts the 2 again, so a
				// 3-character name gives 8 here and Read reads 6 bytes.
				writer.Write(chap.Name.Length * 2 + 2);
				writer.Write(0);
				writer.Write(Encoding.Unicode.GetBytes(chap.Name));
				// 循环写入章节的所有段落
				foreach (Paragraph para in chap)
				{					
					// Text paragraphs get the block marker, zero words and the text's UTF-16 byte
					// length; picture and audio paragraphs write fixed words plus reference words;
					// adv and unknown types write nothing.
					switch(para.Type)
					{
						case ParagraphType.txt:
							writer.Write(0x5F646964);	// did_ 段落标记
							writer.Write(0);
							writer.Write(0);		// 段落长度
							writer.Write(0);		// 标记为文字段落
							writer.Write(0);
							writer.Write(para.Name.Length * 2);
							writer.Write(0);
							writer.Write(0x84540000);
							writer.Write(0x00000100);
							// References are written one-based as Ref + 1, the numbering that Read
							// turns back by subtracting 1.
							writer.Write((uint)(para.Ref + 1));
							writer.Write(0);
						break;
						case ParagraphType.pic:
							writer.Write(0);

							writer.Write(8);
							writer.Write(0);
							writer.Write(0x84520000);
							writer.Write(0x00000100);
							writer.Write((uint)(para.Ref + 1));
							writer.Write(0);
							break;
						case ParagraphType.adv:
							break;
						case ParagraphType.aud:
							writer.Write(4);

							writer.Write(para.Name.Length * 2);
							writer.Write(0);
							writer.Write(0x84540000);
							writer.Write(0x00000100);
							// The first audio reference word is cha.Length + 2 whatever the
							// paragraph is; the second is the paragraph's own Ref + 1.
							writer.Write((uint)(cha.Length + 2));
							writer.Write(0);

							writer.Write(8);
							writer.Write(0);
							writer.Write(0x84520000);
							writer.Write(0x00000100);
							writer.Write((uint)(para.Ref + 1));
							writer.Write(0);

							break;
						default:
							break;
					}
				}
			}

            for(int i=1;i<data.Length;i++)
            {
                // 图片以JPG写入，其余为字节数据
                byte[] bytes = data[i] as byte[];
                uint type = 1;
                // Images are re-encoded as JPEG and tagged type 2, while byte arrays keep type 1.
                if (data[i] is Image)
                {
                    MemoryStream ms = new MemoryStream();
                    ((Image)data[i]).Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                    bytes = ms.ToArray();
                    type = 2;
                }
                writer.Write(0x72646D63); //'cmdr'
                writer.Write((uint)0x00);

                // The length counts the payload plus the three zero bytes written after it; Read
                // subtracts 3 to get the payload and then skips those bytes.
                writer.Write((uint)(bytes.Length + 3)); // 数据长度，含末尾3字节
                writer.Write(0xEAFF0000);

                writer.Write(type); // 数据类型 0x01:文字、0x02:图片、0x03:音频

                writer.Write((uint)1); // 压缩算法
                writer.Write(bytes);
                writer.Write(new byte[3]);
            }            
            writer.Close();
		}	
        #endregion

        #region 函数 Read(string fileName)
        #region 函数说明
		/// <summary>
		/// 读取文件
		/// </summary>
		/// <param name="fileName">NMD文件名</param>
		/// <returns>返回是否读取成功</returns>
        #endregion
		public bool Read(string fileName)
        {
            // Returns false only for a missing file; malformed or truncated content throws from
            // the reader instead.
            if (!File.Exists(fileName))
                return false;
            FileStream stream = File.OpenRead(fileName);
            BinaryReader r = new BinaryReader(stream);
            // flag is scratch: the header words are read only to move the position forward, and
            // their values are not checked.
            uint flag        = r.ReadUInt32(); // nmd\0
            flag = r.ReadUInt32(); // vnr\0
            flag = r.ReadUInt32(); // 文件头 (4字节)
            flag = r.ReadUInt32(); // 整体加密 (4字节)

			// 读取小说标题
            {
                // Each metadata record is a length and three words followed by that many bytes,
                // which are skipped, so Title and Author stay unset after Read.
                int length = r.ReadInt32(); // NM类型长度 (4字节)
                flag = r.ReadUInt32(); // NM类型 (4字节)
                flag = r.ReadUInt32(); // 扩展类型 (4字节)
                flag = r.ReadUInt32(); // 编码标志 (4字节)
                r.ReadBytes(length); 
            }
            {
				// 读取副标题
                int length = r.ReadInt32(); // NM类型长度 (4字节)
                flag = r.ReadUInt32(); // NM类型 (4字节)
                flag = r.ReadUInt32(); // 扩展类型 (4字节)
                flag = r.ReadUInt32(); // 编码标志 (4字节)
                r.ReadBytes(length);
            }
            {
				// 读取简介
				int length = r.ReadInt32(); // NM类型长度 (4字节)
                flag = r.ReadUInt32(); // NM类型 (4字节)
                flag = r.ReadUInt32(); // 扩展类型 (4字节)
                flag = r.ReadUInt32(); // 编码标志 (4字节)
                r.ReadBytes(length);
            }
            {
				// 读取关键字
				int length = r.ReadInt32(); // NM类型长度 (4字节)
                flag = r.ReadUInt32(); // NM类型 (4字节)
                flag = r.ReadUInt32(); // 扩展类型 (4字节)
                flag = r.ReadUInt32(); // 编码标志 (4字节)
                r.ReadBytes(length);
                
            }
            {
				// 读取作者
				int length = r.ReadInt32(); // NM类型长度 (4字节)
                flag = r.ReadUInt32(); // NM类型 (4字节)
                flag = r.ReadUInt32(); // 扩展类型 (4字节)
                flag = r.ReadUInt32(); // 编码标志 (4字节)
                r.ReadBytes(length);
                
            }

			// 读取章节列表
            flag = r.ReadUInt32(); // chl_
            flag = r.ReadUInt32(); // 'tar'<0x00>

            // len sizes the rest of the table header and cou is the chapter count; len - 12 bytes
            // are skipped, which is nothing when len is 12.
            int len         = r.ReadInt32();
            int cou         = r.ReadInt32();
            r.ReadBytes(len - 12);

            this.cha = new Chapter[cou];
            for (int i = 0; i < cou; i++)
            {
                int blen = r.ReadInt32();                 // 长度
                r.ReadInt32();                      // 0
                r.ReadUInt32();                     // 0x0000
                r.ReadUInt32();                     // 0x0001
                // The field holds the UTF-16 byte length plus 2, so 8 means a 6-byte, 3-character
                // name.
                int len2 = r.ReadInt32() - 2;
                r.ReadInt32();

                Encoding en = new UnicodeEncoding();
                string name = en.GetString(r.ReadBytes(len2));
                
                this.cha[i] = new Chapter();
                this.cha[i].Name = name;
                // The paragraph count isn't stored up front, so paragraphs are collected until the
                // marker stops matching.
                System.Collections.ArrayList ps = new System.Collections.ArrayList();
                // The word that fails the test is consumed, so the next chapter record starts
                // right after it.
                while (r.ReadUInt32() == 0x5F646964)
                {
                    //0x00736100    00000000   0C000000  01000000    00000000   0A000000
                    //0x84520000    00000001   08000000  FFFFFF7F    11000000   00000000
                    r.ReadUInt32();
                    int stl = r.ReadInt32();

                    Paragraph pa = new Paragraph();
                    // The paragraph is added before its type is known, so a type other than 0, 1,
                    // 3 or 4 stays in the list with default fields and reads nothing more.
                    ps.Add(pa);
                    int paragraphType = r.ReadInt32();
                    r.ReadInt32();
                    if (paragraphType == 0)
                    {
                        len2 = r.ReadInt32();
                        flag = r.ReadUInt32();
                        flag = r.ReadUInt32();
                        r.ReadInt32();

                        name = en.GetString(r.ReadBytes(len2));

                        //-------------------------------------------
                        r.ReadUInt32(); // 0x84540000
                        r.ReadUInt32(); // 00000100
                        r.ReadUInt32(); // 000010
                        r.ReadUInt32(); // 00000000

                        // Stored references are one-based and Ref becomes zero-based, so a stored
                        // 3 gives Ref 2.
                        pa.Ref = r.ReadInt32() - 1;
                        pa.Name = name;
                        pa.Type = ParagraphType.txt;
                    }
                    else if (paragraphType == 1)
                    {
                        r.ReadUInt32(); // 0x84520000
                        r.ReadUInt32(); // 00000100
                        r.ReadUInt32(); // 000008
                        r.ReadUInt32(); // 00000000

                        pa.Ref = r.ReadInt32() - 1;

                        pa.Name = "[王图]";
                        pa.Type = ParagraphType.pic;
                    }
                    else if (paragraphType == 3)
                    {
                        r.ReadUInt32(); // 0x84540000
                        r.ReadUInt32(); // 00000100
                        r.ReadUInt32(); // 000010
                        r.ReadUInt32(); // 00000000
                        //直接取文本
                        pa.Ref = r.ReadInt32() - 1;

                        pa.Name = "[音讯]";
                        pa.Type = ParagraphType.aud;
                    }
                    else if (paragraphType == 4)
                    {
                        // Type 4 is audio with its own name text, read before the reference words;
                        // type 3 carries only a reference.
                        len2 = r.ReadInt32();
                        r.ReadUInt32();
                        flag = r.ReadUInt32();
                        r.ReadInt32();
                        int k = r.ReadInt32();
                        name = en.GetString(r.ReadBytes(len2));

                        r.ReadUInt32(); // 0x84540000
                        r.ReadUInt32(); // 00000100
                        r.ReadUInt32(); // 00000028
                        r.ReadUInt32(); // 00000000

                        r.ReadUInt32(); // 08000000
                        r.ReadUInt32(); // 8452
                        r.ReadUInt32(); // 00000100

                        pa.Ref = r.ReadInt32() - 1;

						pa.Name = name;
                        pa.Type = ParagraphType.aud;
                    }
                }
                this.cha[i].paragraphs = (Paragraph[])ps.ToArray(typeof(Paragraph));
            }
            r.ReadInt32();
            flag = r.ReadUInt32(); // did_
            flag = r.ReadUInt32(); // nas
            len = r.ReadInt32();
            cou = r.ReadInt32();
            r.ReadBytes(len - 12);
            // cou counts slot 0, so blocks fill slots 1 to cou - 1, and a cou of 1 means no
            // blocks.
            data = new Object[cou];
            data[0] = null;
            for (int i = 1; i < cou; i++)
            {
                flag = r.ReadUInt32(); // cmdr
                flag = r.ReadUInt32();
                // Includes the three trailing bytes skipped at the end of each block.
                int dataLength = r.ReadInt32();

                flag = r.ReadUInt32(); // eaff

                int dataType = r.ReadInt32();
                // Read but not consulted: each payload is kept exactly as stored.
                int compression = r.ReadInt32();

                switch (dataType)
                {
                    // Every type other than 2 is kept as raw bytes.
                    case 1:
						data[i] = r.ReadBytes(dataLength - 3);
                        break;
                    case 2:
                        MemoryStream ms = new MemoryStream(r.ReadBytes(dataLength - 3));
                        // Type 2 becomes an Image; GDI+ keeps reading from the stream for the
                        // image's lifetime, so the MemoryStream is left open.
                        data[i] = Bitmap.FromStream(ms);
                        break;
                    case 3:
                        data[i] = r.ReadBytes(dataLength - 3);
                        break;
                    default:
                        data[i] = r.ReadBytes(dataLength - 3);
                        break;
                }
                r.ReadBytes(3);
            }
            r.Close();
            return true;
		}	
        #endregion
		#endregion

		#region 变量
		/// <summary>
		/// 内容
		/// </summary>
		public Object[] data = new Object[1];	// 第0项留空，与Read一致
		#endregion
		
		#region 属性
		#region 属性 Data
		#region 属性说明
		/// <summary>
		/// 数据属性
		/// </summary>
		#endregion
		public Object[] Data
        {
            get
            {
                // Returns the live array, not a copy, so callers see, and can change, the same
                // entries.
                return data;
            }
        }
        #endregion
        #region 属性 cha
        #region 属性说明
		/// <summary>
		/// 章节属性
		/// </summary>
		#endregion
		public Chapter[] cha = new Chapter[0];
        #endregion
        #region 属性 Chapters
        #region 属性说明
		/// <summary>
		/// 章节属性
		/// </summary>
		#endregion
		public Chapter[] Chapters
        {
            get
            {
                // Same array as cha; AddChapter replaces it, so a reference taken earlier misses
                // later additions.
                return cha;
            }
        }
        #endregion

        #region 属性 txtData
        #region 属性说明
		/// <summary>
		/// 文本属性
		/// </summary>
		#endregion
		public Object[] txtData = new Object[0];
        #endregion

		#region 属性 Title
		#region 属性说明
		/// <summary>
		/// 标题属性
		/// </summary>
		#endregion
		public string Title;
		#endregion

		#region 属性 Author
		#region 属性说明
		/// <summary>
		/// 作者属性
		/// </summary>
		#endregion
		public string Author;
		#endregion
		#endregion
	}
	#endregion
}

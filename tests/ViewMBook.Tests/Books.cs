/*
 * Builds test books on disk and reaches private members by reflection. Umd writes the record
 * layout that UMDFile.Read parses, Nmd has NMDFile.Make write its sample book, and Boxes closes
 * modal boxes from a timer so a test is not blocked. Parallel runs are turned off because tests
 * change the current directory and environment variables.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip.Compression;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace _brinomex.ViewMBook.Tests
{
	/// <summary>
	/// Writes test books and reaches Form1's private members.
	/// </summary>
	static class Books
	{
		public static string Folder()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static byte[] Picture(Color color, ImageFormat format, int width = 8, int height = 8)
		{
			Bitmap bitmap = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bitmap)) g.Clear(color);
			MemoryStream stream = new MemoryStream();
			bitmap.Save(stream, format);
			return stream.ToArray();
		}

		/// <summary>
		/// An NMD book that NMDFile.Make writes, with the pictures c:\0.jpg..c:\3.jpg it reads as relative names.
		/// </summary>
		public static string Nmd(NMD.NMDFile book)
		{
			// Make finds those picture names in the current directory, so a fresh folder keeps
			// each run apart; finally restores the directory even if Make throws.
			string old = Environment.CurrentDirectory;
			Environment.CurrentDirectory = Folder();
			try
			{
				for (int i = 0; i < 4; i++) File.WriteAllBytes("c:\\" + i + ".jpg", Picture(Color.FromArgb(i * 60, 0, 0), ImageFormat.Jpeg));
				book.Make("book.nmd");
				return Path.GetFullPath("book.nmd");
			}
			finally { Environment.CurrentDirectory = old; }
		}

		static void Section(BinaryWriter w, int type, byte[] data)
		{
			// The length includes the 5 header bytes, so the data must stay within 250 bytes to
			// fit in one byte.
			w.Write((byte)'#'); w.Write((ushort)type); w.Write((byte)0); w.Write((byte)(data.Length + 5)); w.Write(data);
		}

		static void Block(BinaryWriter w, byte[] data)
		{
			// Write(0) writes a 4-byte int, and the length includes the 9 header bytes, matching
			// UMDFile's ReadUInt32() - 9.
			w.Write((byte)'$'); w.Write(0); w.Write(data.Length + 9); w.Write(data);
		}

		/// <summary>
		/// A UMD book: kind 1 text (content split into two zlib blocks with a 0xF1 section between them), kind 2 pictures.
		/// </summary>
		public static string Umd(string path, int kind, string[] titles, int[] offsets, byte[][] content, byte[] cover)
		{
			BinaryWriter w = new BinaryWriter(File.Create(path));
			w.Write(0xDE9A9B89);
			Section(w, 0x01, new byte[] { (byte)kind, 0, 0 });
			Section(w, 0x02, Encoding.Unicode.GetBytes("书名"));
			Section(w, 0x03, Encoding.Unicode.GetBytes("作者"));
			for (int i = 0; i < content.Length; i++)
			{
				// UMDFile has no case for 0xF1, so the block that follows still counts as content.
				if (i > 0) Section(w, 0xF1, new byte[16]);
				if (kind != 1) { Block(w, content[i]); continue; }
				Deflater deflater = new Deflater();
				deflater.SetInput(content[i]);
				deflater.Finish();
				byte[] buffer = new byte[65536];
				// There is a single Deflate call, so each compressed part must fit in 64 KiB.
				int length = deflater.Deflate(buffer);
				Array.Resize(ref buffer, length);
				Block(w, buffer);
			}
			MemoryStream list = new MemoryStream();
			foreach (int offset in offsets) list.Write(BitConverter.GetBytes(offset), 0, 4);
			// Only the record type matters here: it tells the reader how to take the next block.
			Section(w, 0x83, new byte[4]);
			Block(w, list.ToArray());
			list = new MemoryStream();
			// The length byte counts UTF-16 bytes, which limits a title to 127 characters.
			foreach (string title in titles) { byte[] b = Encoding.Unicode.GetBytes(title); list.WriteByte((byte)b.Length); list.Write(b, 0, b.Length); }
			Section(w, 0x84, new byte[4]);
			Block(w, list.ToArray());
			if (cover != null) { Section(w, 0x82, new byte[5]); Block(w, cover); }
			Section(w, 0x0C, new byte[4]);
			w.Close();
			return path;
		}

		public static object Get(object o, string field)
		{
			// Finds only private instance members of the object's runtime type.
			return o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		public static object Call(object o, string method, params object[] args)
		{
			return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
		}

		/// <summary>
		/// Runs the action, closing each modal box it opens; returns how many were closed.
		/// </summary>
		public static int Boxes(Action action)
		{
			int count = 0;
			// A Windows Forms timer ticks on the UI message loop, which a modal box keeps running,
			// so it fires while the action waits inside a box.
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				// The list is copied first because closing a form changes Application.OpenForms.
				foreach (Form form in new ArrayList(Application.OpenForms))
					if (!(form is Form1)) { form.Close(); count++; }
			};
			timer.Start();
			try { action(); }
			finally { timer.Dispose(); }
			return count;
		}
	}
}

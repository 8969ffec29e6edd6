// Stand-in for Khendys.Controls.ExRichTextBox (Khendys Gomes' RichTextBox extension), which no
// package registry serves: only the members Form1 calls. Mono's RichTextBox keeps an inserted
// picture as a one-character placeholder and does not paint it; that is the host's limit.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Khendys.Controls
{
	#region 类 ExRichTextBox
	#region 类说明
	/// <summary>
	/// 可插入图片的RichTextBox
	/// </summary>
	#endregion
	public class ExRichTextBox : RichTextBox
	{
		#region 变量
		/// <summary>
		/// 文字颜色
		/// </summary>
		private RtfColor textColor;
		/// <summary>
		/// 高亮颜色
		/// </summary>
		private RtfColor higlightColor;
		#endregion

		#region 构造方法 ExRichTextBox()
		public ExRichTextBox()
		{}
		#endregion

		#region 属性
		#region 属性 TextColor
		/// <summary>
		/// 文字颜色属性
		/// </summary>
		public RtfColor TextColor
		{
			get
			{
				return textColor;
			}
			set
			{
				textColor = value;
			}
		}
		#endregion

		#region 属性 HiglightColor
		/// <summary>
		/// 高亮颜色属性
		/// </summary>
		public RtfColor HiglightColor
		{
			get
			{
				return higlightColor;
			}
			set
			{
				higlightColor = value;
			}
		}
		#endregion
		#endregion

		#region 方法 InsertImage
		#region 方法说明
		/// <summary>
		/// 在光标处以RTF图片插入图片
		/// </summary>
		/// <param name="image">图片</param>
		#endregion
		public void InsertImage(Image image)
		{
			MemoryStream stream = new MemoryStream();
			image.Save(stream, ImageFormat.Png);
			// 尺寸以缇为单位，每像素15缇
			StringBuilder rtf = new StringBuilder();
			rtf.AppendFormat(@"{{\rtf1{{\pict\pngblip\picw{0}\pich{1}\picwgoal{2}\pichgoal{3} ", image.Width, image.Height, image.Width * 15, image.Height * 15);
			foreach (byte b in stream.ToArray()) rtf.Append(b.ToString("x2"));
			rtf.Append("}}");
			this.SelectedRtf = rtf.ToString();
		}
		#endregion
	}
	#endregion
}

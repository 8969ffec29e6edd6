using System;

namespace _brinomex.ViewMBook.NMD
{
	#region 类 Paragraph
	#region 类说明
	/// <summary>
	/// Paragraph 文章段落类实现
	/// </summary>
	#endregion
	public class Paragraph
	{
		public Paragraph()
		{}

		#region 属性
		#region 属性 Type
		#region 属性说明
		/// <summary>
		/// 段落类型属性
		/// </summary>
		#endregion
		public ParagraphType Type
		{
			set
			{
				type = value;
			}
			get
			{
				return type;
			}
		}
		#endregion

		#region 属性 Name
		#region 属性说明
		/// <summary>
		/// 名称属性
		/// </summary>
		#endregion
		public string Name
		{
			set
			{
				name = value;
			}
			get
			{
				return name;
			}
		}
		#endregion

		#region 属性 Ref
		#region 属性说明
		/// <summary>
		/// 引用属性
		/// </summary>
		#endregion
		public int Ref
		{
			// Read stores the file value minus one, and Make writes Ref plus one, so a read
			// followed by a make keeps the file value. openNMD treats Ref as one-based into Data
			// and txtData.
			set
			{
				reference = value;
			}
			get
			{
				return reference;
			}
		}
		#endregion
        #endregion

        #region 变量
		/// <summary>
		/// 引用
		/// </summary>
		private int reference;
		/// <summary>
		/// 名称
		/// </summary>
		private string name;
		/// <summary>
		/// 类型
		/// </summary>
		private ParagraphType type;
		#endregion
	}
	#endregion
}

using System;
using System.Collections;

namespace _brinomex.ViewMBook.NMD
{
	#region 类 Chapter
	#region 类说明
	/// <summary>
	/// Chapter 章节信息处理类实现
	/// </summary>
	#endregion
	public class Chapter : IEnumerable
	{
		#region 构造方法
		public Chapter()
		{}
		#endregion
		
	
		#region 属性
		#region 属性 Name
		#region 属性说明
		/// <summary>
		/// 标题属性
		/// </summary>
		#endregion
		public String Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
		#endregion

		#region 属性 Paragraphs
		#region 属性说明
		/// <summary>
		/// 段落属性
		/// </summary>
		#endregion
		public Paragraph[] Paragraphs
		{
			// Write-only; Read assigns the public paragraphs field directly. A new Chapter has
			// paragraphs null, so enumerating it before assignment throws NullReferenceException.
			set
			{
				paragraphs = value;
			}
		}
		#endregion
		
		#endregion
			
		#region 变量
		/// <summary>
		/// 段落集合
		/// </summary>
		public Paragraph[] paragraphs;
		/// <summary>
		/// 名称
		/// </summary>
		private string name;
		#endregion

		#region 方法
		#region 方法 GetEnumerator
		#region 方法说明
		/// <summary>
		/// 获取迭代器
		/// </summary>
		/// <returns>返回迭代器</returns>
		#endregion
		public IEnumerator GetEnumerator()
		{
			// 返回迭代器
			return paragraphs.GetEnumerator();
		}
		#endregion

		#endregion
	}
	#endregion
}

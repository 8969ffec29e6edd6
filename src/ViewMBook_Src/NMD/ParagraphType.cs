namespace _brinomex.ViewMBook.NMD
{
	#region 枚举 ParagraphType
	#region 枚举说明
	/// <summary>
	/// 文章段落类型类实现
	/// </summary>
	#endregion
	public enum ParagraphType
	{
		/// <summary>
		/// 文本
		/// </summary>
		txt,
		/// <summary>
		/// 图片
		/// </summary>
		pic,
		/// <summary>
		/// Adv
		/// </summary>
		adv,
		/// <summary>
		/// 音频
		/// </summary>
		aud
	}
	#endregion
}

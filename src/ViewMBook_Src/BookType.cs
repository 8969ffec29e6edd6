namespace _brinomex.ViewMBook
{
	#region 枚举 BookType
	#region 枚举说明
	/// <summary>
	/// 电子书类型
	/// </summary>
	#endregion
	public enum BookType
	{
		/// <summary>
		/// 文字
		/// </summary>
		文字 = 0,
		/// <summary>
		/// 写真
		/// </summary>
		写真 = 1,
		/// <summary>
		/// 漫画
		/// </summary>
		漫画 = 2
	}
	#endregion
}

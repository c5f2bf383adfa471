namespace UIWidgets
{
	/// <summary>
	/// SlideBlockAxis types.
	/// </summary>
	public enum SlideBlockAxis
    {
		/// <summary>
		/// Left to right.
		/// </summary>
		LeftToRight = 0,

		/// <summary>
		/// Top to bottom.
		/// </summary>
		TopToBottom = 1,

		/// <summary>
		/// Right to left.
		/// </summary>
		RightToLeft = 2,

		/// <summary>
		/// Bottom to top.
		/// </summary>
		BottomToTop = 3,
	}
}

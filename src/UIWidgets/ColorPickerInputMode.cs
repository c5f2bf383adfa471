namespace UIWidgets
{
	/// <summary>
	/// Color picker input mode.
	/// </summary>
	public enum ColorPickerInputMode
    {
		/// <summary>
		/// None.
		/// </summary>
		None = -1,

		/// <summary>
		/// RGB.
		/// </summary>
		RGB = 0,

		/// <summary>
		/// HSV.
		/// </summary>
		HSV = 1,
	}
}

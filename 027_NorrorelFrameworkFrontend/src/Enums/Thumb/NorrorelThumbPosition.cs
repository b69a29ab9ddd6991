namespace Norrorel.Framework.Frontend.Enums.Thumb
{
	/// <summary>
	/// Represents the NorrorelThumbPosition
	/// </summary>
	public enum NorrorelThumbPosition
	{
		/// <summary>
		/// TopLeft
		/// </summary>
		TopLeft = 0,
		/// <summary>
		/// TopRight
		/// </summary>
		TopRight = 1,
		/// <summary>
		/// BottomRight
		/// </summary>
		BottomRight = 3,
		/// <summary>
		/// BottomLeft
		/// </summary>
		BottomLeft = 4
	}
}

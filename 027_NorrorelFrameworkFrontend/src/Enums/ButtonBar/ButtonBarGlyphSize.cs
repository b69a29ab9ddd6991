namespace Norrorel.Framework.Frontend.Enums.ButtonBar
{
	/// <summary>
	/// Represents the ButtonBarGlyphSize
	/// </summary>
	public enum ButtonBarGlyphSize
	{
		/// <summary>
		/// Small
		/// </summary>
		Small = 0,
		/// <summary>
		/// Large
		/// </summary>
		Large = 1
	}
}

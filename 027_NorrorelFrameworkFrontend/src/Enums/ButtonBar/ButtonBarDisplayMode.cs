namespace Norrorel.Framework.Frontend.Enums.ButtonBar
{
	/// <summary>
	/// Represents the ButtonBarDisplayMode
	/// </summary>
	public enum ButtonBarDisplayMode
	{
		/// <summary>
		/// Glyph
		/// </summary>
		Glyph = 0,
		/// <summary>
		/// GlyphAndText
		/// </summary>
		GlyphAndText = 1,
		OnlyText = GlyphAndText,
		TextBelow = 2
	}
}

namespace Norrorel.Framework.Extensions;

public static class PictureExtensions
{
	public static bool IsSvg(this byte[]? bytes)
	{
		// A null or empty array is not treated as SVG.
		if (bytes is not {Length: > 0})
		{
			return false;
		}
		// XML starts with '<'
		byte firstByte = bytes[0];
		// Only the first byte is checked, so a leading BOM or whitespace gives false.
		return firstByte == 60; // 0x3C is '<' in ASCII

	}
}

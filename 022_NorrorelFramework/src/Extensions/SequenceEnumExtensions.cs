/*
 * Named comparisons for enum values, built on Enum.CompareTo. That call orders values by their
 * underlying numbers rather than declaration order, and throws ArgumentException when the two
 * values belong to different enum types.
 */
namespace Norrorel.Framework.Extensions;

public static class SequenceEnumExtensions
{
	public static bool IsEqualTo(this Enum first, Enum second)
	{
		return first.CompareTo(second) == 0;
	}

	public static bool IsNotEqualTo(this Enum first, Enum second)
	{
		return first.CompareTo(second) != 0;
	}

	public static bool ComesBefore(this Enum first, Enum second)
	{
		return first.CompareTo(second) < 0;
	}


	public static bool ComesAfter(this Enum first, Enum second)
	{
		return first.CompareTo(second) > 0;
	}

	public static bool IsEqualToOrComesBefore(this Enum first, Enum second)
	{
		return first.CompareTo(second) <= 0;
	}


	public static bool IsEqualToOrComesAfter(this Enum first, Enum second)
	{
		return first.CompareTo(second) >= 0;
	}
}

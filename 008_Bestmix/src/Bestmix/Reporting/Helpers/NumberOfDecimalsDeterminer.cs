/*
 * Picks how many decimal places to show for a number by its magnitude, choosing among three counts
 * fixed at construction.
 */
namespace Bestmix.Reporting.Helpers;

public class NumberOfDecimalsDeterminer
{
    private readonly int _numberOfDecimalsSmallerThan10;
    private readonly int _numberOfDecimalsBetween10And100;
    private readonly int _numberOfDecimalsGreaterOrEqualThan100;

    public NumberOfDecimalsDeterminer(int numberOfDecimalsSmallerThan10, int numberOfDecimalsBetween10And100, int numberOfDecimalsGreaterOrEqualThan100)
    {
        _numberOfDecimalsSmallerThan10 = numberOfDecimalsSmallerThan10;
        _numberOfDecimalsBetween10And100 = numberOfDecimalsBetween10And100;
        _numberOfDecimalsGreaterOrEqualThan100 = numberOfDecimalsGreaterOrEqualThan100;
    }

    /// <summary>
    /// The bands are half-open: 9.99 gets the first count, exactly 10 and 99.9 the second, and 100
    /// and above the third. Negative values land in the first band because the value is not made
    /// absolute. NaN fails both comparisons and gets the third count.
    /// </summary>
    public int Determine(double value)
    {
        if (value < 10) return _numberOfDecimalsSmallerThan10;

        return value < 100 ? _numberOfDecimalsBetween10And100 : _numberOfDecimalsGreaterOrEqualThan100;
    }
}

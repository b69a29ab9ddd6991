/*
 * Lists display widths in pixels, with Auto as 0. Most members are alias names that share a value,
 * so a switch or comparison sees only the number. Because several names share each value,
 * Enum.ToString returns one of them with no fixed choice; store and compare the number rather than
 * the name.
 */
namespace Norrorel.Framework.Enums;

public enum DisplayWidth
{
  /// <summary>
  /// Auto is 0, which is the enum's default value, so an unset width reads as Auto; it is also
  /// named None, _0, Default and MinimalRequired.
  /// </summary>
  Auto,
  Small = 150, 
  Medium = 300,
  Large = 600,
  None = Auto,
  _0 = Auto,
  _600 = Large,
  // Widths the callers name that no member above has, in pixels (short numbers count tens or hundreds).
  XSmall = 75, Characters8 = 80, H100 = 100, OneSixth = 100, _1 = 100, W10 = 100, reg120px = 120,
  /// <summary>
  /// OneThird (200) and TwoThirdsOfTheField (400) are thirds of Large's 600, and OneSixth at 100 is
  /// a sixth of it; Width125 gives 125, which Chars12_5 shares.
  /// </summary>
  Width125 = 125, OneThird = 200, _2 = 200, Width2 = 200, Char20 = 200, W230 = 230, TwoThirdsOfTheField = 400,
  /// <summary>
  /// Triple, TripleWidthField and Enlarged3x are 450, three times Small's 150; MediumLarge and
  /// CopyEntities share that value.
  /// </summary>
  _4 = 400, W4 = 400, MediumLarge = 450, TripleWidthField = 450, Triple = 450, Enlarged3x = 450,
  /// <summary>
  /// Sixfold is 900, six times Small's 150, and Thousand is 1000.
  /// </summary>
  CopyEntities = 450, W5 = 500, W7 = 700, W8 = 800, Eight = 800, Sixfold = 900, Thousand = 1000,
  /// <summary>
  /// DoubleMaxWidth is 1200, twice Large's 600, and the widest value in the enum.
  /// </summary>
  DoubleMaxWidth = 1200,
  // Other names the callers use for the members above.
  Default = Auto, MinimalRequired = Auto,
  /// <summary>
  /// These extra-small names all resolve to XSmall, which is 75.
  /// </summary>
  ExtraSmall = XSmall, Tiny = XSmall, Micro = XSmall, Xts = XSmall, Col_75 = XSmall,
  Sm = Small, s = Small, S = Small, Narrow = Small, Short = Small, SingleNumberField = Small,
  /// <summary>
  /// Percent25, Quart and QuarterFillForm are Small, a fixed 150 rather than a share of the field;
  /// likewise Percent50 and Half are Medium (300), and Percent100 is Large (600).
  /// </summary>
  Percent25 = Small, Quart = Small, QuarterFillForm = Small, Quarter0_3 = Small, Narrower = Small,
  Thinner = Small, NormalSmall = Small, TwoMicro = Small, Xxxxx = Small, Width15 = Small, Cm1_5 = Small,
  _1to5 = Small, Width150 = Small, W150 = Small, D150 = Small, Width_150 = Small, d150 = Small,
  FixWidth150 = Small, Label_150 = Small, w150 = Small, S150 = Small, Placeholder150 = Small, _150 = Small,
  DW150 = Small, Col150 = Small, WIDTH_150 = Small, Default150 = Small, Units150 = Small, Expand150 = Small,
  /// <summary>
  /// A name's number does not set its value: Huge150 is 150, exactly like Small.
  /// </summary>
  Huge150 = Small, BasicWidth_150 = Small, Px150 = Small, FieldWidth150 = Small, x150 = Small,
  Standard150 = Small, Px_150 = Small, Characters150 = Small, Column150 = Small, OneFifty = Small,
  Chars12_5 = Width125,
  Normal = Medium, M = Medium, Md = Medium, m = Medium, Standard = Medium, Regular = Medium, Std = Medium,
  General = Medium, GeneralTextBox = Medium, NormalTextBox = Medium, NormalText = Medium, Form = Medium,
  FieldDefaultWidth = Medium, Percent50 = Medium, Half = Medium, HalfWidth = Medium, HalfSize = Medium,
  HalfColumn = Medium, WidthHalf = Medium, QuiteMedium = Medium, Width30 = Medium, Cm3 = Medium, xs3 = Medium,
  /// <summary>
  /// Double and Three are Medium (300); Double is not twice Medium.
  /// </summary>
  Char30 = Medium, Three = Medium, Double = Medium, W = Medium, LookupDropDown = Medium,
  IngredientFilter = Medium, Graph = Medium, Width300 = Medium, _300 = Medium, W300 = Medium,
  Custom300 = Medium, Fixed300 = Medium, Normal300 = Medium, D300 = Medium, Width_300 = Medium, d300 = Medium,
  w300 = Medium, FixWidth300 = Medium, C300 = Medium, M300 = Medium, DisplayWidth300 = Medium,
  Field300 = Medium, Col300 = Medium, Default300 = Medium, px300 = Medium, x300 = Medium, _300px = Medium,
  Px300 = Medium, FieldWidth300 = Medium, Medium300 = Medium, Characters300 = Medium, Unit300 = Medium,
  Standard300 = Medium, ThreeHundred = Medium, Width300L1 = Medium,
  /// <summary>
  /// Full, Fill, MaxWidth and Rest are all Large, a fixed 600, which is still narrower than
  /// Thousand or DoubleMaxWidth.
  /// </summary>
  L = Large, l = Large, Wide = Large, Long = Large, Big = Large, Full = Large, MaxWidth = Large, Fill = Large,
  FillContent = Large, Rest = Large, Percent100 = Large, Extended = Large, Wider = Large, NormalWide = Large,
  /// <summary>
  /// XLarge, ExtraLarge, XXL and UltraWide all equal Large (600), not a wider step.
  /// </summary>
  Large2 = Large, WideB = Large, Wide3 = Large, XLarge = Large, ExtraLarge = Large, EXTRA_LARGE = Large,
  XXL = Large, XXLarge = Large, UltraWide = Large, ExtremeWide = Large, XXX_Wide = Large, Super = Large,
  ExtraLong = Large, Width60 = Large, Cm6 = Large, xs6 = Large, Char60 = Large, W6 = Large, Six = Large,
  Width600 = Large, Custom600 = Large, W600 = Large, Fixed600 = Large, _600X = Large, d600 = Large,
  w600 = Large, Pixel_600 = Large, M600 = Large, X600 = Large, Col600 = Large, DisplayWidth600 = Large,
  /// <summary>
  /// OneAndAHalf600 is Large, 600.
  /// </summary>
  Default600 = Large, LargeMaximum600 = Large, WDT_600 = Large, OneAndAHalf600 = Large, Px600 = Large,
  Unit600 = Large
}

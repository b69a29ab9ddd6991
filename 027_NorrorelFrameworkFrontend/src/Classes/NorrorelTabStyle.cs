using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Helpers;
using System.Windows;

namespace Norrorel.Framework.Frontend.Classes;

/// <summary>
/// Every setter compares first and returns on an equal value, so assigning the same value raises no
/// PropertyChanged and triggers no rebinding.
/// </summary>
public class NorrorelTabStyle : OverwritableObject
{
    private bool allowClose;
    private bool allowMove;
    private bool allowSpinner;
    private bool allowImage;
    private bool allowErrors;
    private bool allowBoundingBox;
    private double borderThickness;
    private double borderCornerRadius;
    /// <summary>
    /// Colour fields start at NorrorelColor.None rather than null, so consumers can read them
    /// without a null check until assigned.
    /// </summary>
    private NorrorelColor borderColor = NorrorelColor.None;
    private double firstTabIndentWidth;
    private double tabItemHeight;
    private int tabItemWidth;
    private int selectedTabMinWidth;
    private bool isTabVariableWidth;
    private bool isTabDraggable;
    private double textSize;
    private double textUnderlineOffset;
    private double textUnderlineThickness;
    private bool isTextCenter;
    private bool isTextBoldNormal;
    private bool isTextBoldSelected;
    private bool isTextBoldHover;
    private bool isTextUnderlinedNormal;
    private bool isTextUnderlinedSelected;
    private bool isTextUnderlinedHover;
    private NorrorelColor backgroundColorNormal = NorrorelColor.None;
    private NorrorelColor backgroundColorSelected = NorrorelColor.None;
    private NorrorelColor backgroundColorHover = NorrorelColor.None;
    /// <summary>
    /// The only colour with a non-None default, so validation errors show a tinted background even
    /// when no style sets one.
    /// </summary>
    private NorrorelColor backgroundColorValidationError = NorrorelColor.FromHexValueOrName("#FFFFECF1");
    private NorrorelColor textColorNormal = NorrorelColor.None;
    private NorrorelColor textColorSelected = NorrorelColor.None;
    private NorrorelColor textColorHover = NorrorelColor.None;
    private int borderMarginRightSize;
    /// <summary>
    /// Top and bottom margins default to 1 while all other sizes default to 0.
    /// </summary>
    private double marginTopSize = 1;
    private double marginBottomSize = 1;
    private AutomationIdTabLevel tabLevel;

    public bool AllowClose
    {
        get => allowClose;
        set
        {
            if (allowClose == value) return;
            allowClose = value;
            NotifyOfPropertyChange(() => AllowClose);
        }
    }

    public bool AllowMove
    {
        get => allowMove;
        set
        {
            if (allowMove == value) return;
            allowMove = value;
            NotifyOfPropertyChange(() => AllowMove);
        }
    }

    public bool AllowSpinner
    {
        get => allowSpinner;
        set
        {
            if (allowSpinner == value) return;
            allowSpinner = value;
            NotifyOfPropertyChange(() => AllowSpinner);
        }
    }

    public bool AllowImage
    {
        get => allowImage;
        set
        {
            if (allowImage == value) return;
            allowImage = value;
            NotifyOfPropertyChange(() => AllowImage); 
        }
    }

    public bool AllowErrors
    {
        get => allowErrors;
        set
        {
            if (allowErrors == value) return;
            allowErrors = value;
            NotifyOfPropertyChange(() => AllowErrors);
        }
    }

    public bool AllowBoundingBox
    {
        get => allowBoundingBox;
        set
        {
            if (allowBoundingBox == value) return;
            allowBoundingBox = value;
            NotifyOfPropertyChange(() => AllowBoundingBox);
        }
    }

    /// <summary>
    /// description = Border thickness in pixels (double)
    /// </summary>
    public double BorderThickness
    {
        get => borderThickness;
        set
        {
            // Exact double comparison: a value differing only by rounding, such as 0.1 + 0.2
            // against 0.3, counts as a change and notifies.
            if (borderThickness == value) return;
            borderThickness = value;
            NotifyOfPropertyChange(() => BorderThickness);
        }
    }

    public double BorderCornerRadius
    {
        get => borderCornerRadius;
        set
        {
            if (borderCornerRadius == value) return;
            borderCornerRadius = value;
            NotifyOfPropertyChange(() => BorderCornerRadius);
        }
    }

    /// <summary>
    /// description = Border color = 'None' ARGB in hex for example #FFAAAA
    /// </summary>
    public NorrorelColor BorderColor
    {
        get => borderColor;
        set
        {
            // Object.Equals is used because NorrorelColor is a class-like value; it calls the
            // type's own Equals override when both sides are non-null, and treats two nulls as
            // equal.
            if (Equals(borderColor, value)) return;
            borderColor = value;
            NotifyOfPropertyChange(() => BorderColor);
        }
    }

    /// <summary>
    /// description = Tab Margin between edge and first tabitem (double pixels)
    /// </summary>
    public double FirstTabIndentWidth
    {
        get => firstTabIndentWidth;
        set
        {
            if (firstTabIndentWidth == value) return;
            firstTabIndentWidth = value;
            NotifyOfPropertyChange(() => FirstTabIndentWidth);
        }
    }

    /// <summary>
    /// description = 'Tab height in pixels (double)'
    /// </summary>
    public double TabItemHeight
    {
        get => tabItemHeight;
        set
        {
            if (tabItemHeight == value) return;
            tabItemHeight = value;
            NotifyOfPropertyChange(() => TabItemHeight);
        }
    }

    /// <summary>
    /// description = 'Tab Width of a selected Tab in pixels (int)'
    /// </summary>
    public int TabItemWidth
    {
        // Stored as int while TabItemHeight is a double, so fractional widths cannot be
        // represented.
        get => tabItemWidth;
        set
        {
            if (tabItemWidth == value) return;
            tabItemWidth = value;
            NotifyOfPropertyChange(() => TabItemWidth);
        }
    }

    /// <summary>
    /// description = 'Tab Minimum Width in pixels of a selected Tab (int)
    /// </summary>
    public int SelectedTabMinWidth
    {
        get => selectedTabMinWidth;
        set
        {
            if (selectedTabMinWidth == value) return;
            selectedTabMinWidth = value;
            NotifyOfPropertyChange(() => SelectedTabMinWidth);
        }
    }

    /// <summary>
    /// description = 'Allow Tabs to be dynamic width (true,false)
    /// </summary>
    public bool IsTabVariableWidth
    {
        get => isTabVariableWidth;
        set
        {
            if (isTabVariableWidth == value) return;
            isTabVariableWidth = value;
            NotifyOfPropertyChange(() => IsTabVariableWidth);
        }
    }

    /// <summary>
    /// description = 'Allow Tab to be draggable (true,false)'
    /// </summary>
    public bool IsTabDraggable
    {
        get => isTabDraggable;
        set
        {
            if (isTabDraggable == value) return;
            isTabDraggable = value;
            NotifyOfPropertyChange(() => IsTabDraggable);
        }
    }

    /// <summary>
    /// description = 'Tab text size in pixels (double)'
    /// </summary>
    public double TextSize
    {
        get => textSize;
        set
        {
            if (textSize == value) return;
            textSize = value; 
            NotifyOfPropertyChange(() => TextSize);
        }
    }

    /// <summary>
    /// description = 'Tab text underline offset from center (double)'
    /// </summary>
    public double TextUnderlineOffset
    {
        get => textUnderlineOffset;
        set
        {
            if (textUnderlineOffset == value) return;
            textUnderlineOffset = value;
            NotifyOfPropertyChange(() => TextUnderlineOffset);
        }
    }

    /// <summary>
    /// description = 'Tab text underline Thickness in pixels (double)'
    /// </summary>
    public double TextUnderlineThickness
    {
        get => textUnderlineThickness;
        set
        {
            if (textUnderlineThickness == value) return;
            textUnderlineThickness = value;
            NotifyOfPropertyChange(() => TextUnderlineThickness);
        }
    }

    public bool IsTextCenter
    {
        get => isTextCenter;
        set
        {
            if (isTextCenter == value) return;
            isTextCenter = value;
            NotifyOfPropertyChange(() => IsTextCenter);
        }
    }

    public bool IsTextBoldNormal
    {
        get => isTextBoldNormal;
        set
        {
            if (isTextBoldNormal == value) return;
            isTextBoldNormal = value;
            NotifyOfPropertyChange(() => IsTextBoldNormal);
        }
    }

    public bool IsTextBoldSelected
    {
        get => isTextBoldSelected;
        set
        {
            if (isTextBoldSelected == value) return;
            isTextBoldSelected = value;
            NotifyOfPropertyChange(() => IsTextBoldSelected);
        }
    }

    public bool IsTextBoldHover
    {
        get => isTextBoldHover;
        set
        {
            if (isTextBoldHover == value) return;
            isTextBoldHover = value;
            NotifyOfPropertyChange(() => IsTextBoldHover);
        }
    }

    public bool IsTextUnderlinedNormal
    {
        get => isTextUnderlinedNormal;
        set
        {
            if (isTextUnderlinedNormal == value) return;
            isTextUnderlinedNormal = value;
            NotifyOfPropertyChange(() => IsTextUnderlinedNormal);
        }
    }

    public bool IsTextUnderlinedSelected
    {
        get => isTextUnderlinedSelected;
        set
        {
            if (isTextUnderlinedSelected == value) return;
            isTextUnderlinedSelected = value;
            NotifyOfPropertyChange(() => IsTextUnderlinedSelected);
        }
    }

    public bool IsTextUnderlinedHover
    {
        get => isTextUnderlinedHover;
        set
        {
            if (isTextUnderlinedHover == value) return;
            isTextUnderlinedHover = value; 
            NotifyOfPropertyChange(() => IsTextUnderlinedHover);
        }
    }

    /// <summary>
    /// description = 'Tab background color in normal mode = 'None' ARGB in hex for example #FFAAAA (string)'
    /// </summary>
    public NorrorelColor BackgroundColorNormal
    {
        get => backgroundColorNormal;
        set
        {
            // Same Equals rule as BorderColor; assigning null over None counts as a change unless
            // NorrorelColor's Equals treats them alike.
            if (Equals(backgroundColorNormal, value)) return;
            backgroundColorNormal = value; 
            NotifyOfPropertyChange(() => BackgroundColorNormal);
        }
    }

    /// <summary>
    /// description = 'Tab background color in selected mode = 'None' ARGB in hex for example #FFAAAA (string)'
    /// </summary>
    public NorrorelColor BackgroundColorSelected
    {
        get => backgroundColorSelected;
        set
        {
            if (Equals(backgroundColorSelected, value)) return;
            backgroundColorSelected = value;
            NotifyOfPropertyChange(() => BackgroundColorSelected);
        }
    }

    /// <summary>
    /// description = 'Tab background color in mouse hover = 'None' ARGB in hex for example #FFAAAA (string)'
    /// </summary>
    public NorrorelColor BackgroundColorHover
    {
        get => backgroundColorHover;
        set
        {
            if (Equals(backgroundColorHover, value)) return;
            backgroundColorHover = value;
            NotifyOfPropertyChange(() => BackgroundColorHover);
        }
    }

    /// <summary>
    /// description = 'Tab background color in validation error mode = 'None' ARGB in hex for example #FFAAAA (string)'
    /// </summary>
    public NorrorelColor BackgroundColorValidationError
    {
        get => backgroundColorValidationError;
        set
        {
            if (Equals(backgroundColorValidationError, value)) return;
            backgroundColorValidationError = value;
            NotifyOfPropertyChange(() => BackgroundColorValidationError);
        }
    }


    /// <summary>
    /// description = 'Tab text color in normal mode = 'None' ARGB in hex for example #FFAAAA (string)'
    /// </summary>
    public NorrorelColor TextColorNormal
    {
        get => textColorNormal;
        set
        {
            if (Equals(textColorNormal, value)) return;
            textColorNormal = value;
            NotifyOfPropertyChange(() => TextColorNormal);
        }
    }

    /// <summary>
    /// description = 'Tab text color in selected mode = 'None' ARGB in hex for example #FFAAAA (string)'
    /// </summary>
    public NorrorelColor TextColorSelected
    {
        get => textColorSelected;
        set
        {
            if (Equals(textColorSelected, value)) return;
            textColorSelected = value;
            NotifyOfPropertyChange(() => TextColorSelected);
        }
    }

    /// <summary>
    /// description = 'Tab text color in mouse hover = 'None' ARGB in hex for example #FFAAAA (string)'
    /// </summary>
    public NorrorelColor TextColorHover
    {
        get => textColorHover;
        set
        {
            if (Equals(textColorHover, value)) return;
            textColorHover = value;
            NotifyOfPropertyChange(() => TextColorHover);
        }
    }

    /// <summary>
    /// description = 'Right margin in pixels (int)
    /// </summary>
    public int BorderMarginRightSize
    {
        // Int like TabItemWidth, while the top and bottom margins are doubles.
        get => borderMarginRightSize;
        set
        {
            if (borderMarginRightSize == value) return;
            borderMarginRightSize = value;
            NotifyOfPropertyChange(() => BorderMarginRightSize);
        }
    }

    /// <summary>
    /// description = 'Margin at the top between border and tab in pixels (double)
    /// </summary>
    public double MarginTopSize
    {
        get => marginTopSize;
        set
        {
            if (marginTopSize == value) return;
            marginTopSize = value;
            NotifyOfPropertyChange(() => MarginTopSize);
        }
    }

    /// <summary>
    /// description = 'Margin between border and tab in pixels (double)
    /// </summary>
    public double MarginBottomSize
    {
        get => marginBottomSize;
        set
        {
            if (marginBottomSize == value) return;
            marginBottomSize = value;
            NotifyOfPropertyChange(() => MarginBottomSize);
        }
    }

    /// <summary>
    /// description = 'Tab level 1 = view models main view tabs, level 2 = inside main tabs'
    /// </summary>
    public AutomationIdTabLevel TabLevel
    {
        // Compared with == as an enum, so any integer cast to AutomationIdTabLevel is stored
        // without range checks.
        get => tabLevel;
        set
        {
            if (tabLevel == value) return;
            tabLevel = value;
            NotifyOfPropertyChange(() => TabLevel);
        }
    }
}

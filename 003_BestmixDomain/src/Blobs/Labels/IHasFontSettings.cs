/*
 * Font, size, colour and bold, underline and italic flags, plus an optional UseFontFrom string
 * that may be null.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.Blobs.Labels;

public interface IHasFontSettings
{
    string? UseFontFrom { get; set; }
    NorrorelFont Font { get; set; }
    int FontSize { get; set; }
    NorrorelColor FontColor { get; set; }
    bool IsBold { get; set; }
    bool IsUnderline { get; set; }
    bool IsItalic { get; set; }
}

using System;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    /// <summary>
    /// How a grid marks rows as invalid, independent of the row type.
    /// </summary>
    public interface INorrorelGridContextItemsInvalidator
    {
        NorrorelTranslateToken? InvalidIndicationToken { get; set; }
        NorrorelTranslateToken? InvalidColumnheaderToken { get; set; }
        string? CalculatedInvalidFieldPath { get; set; }
        Func<object, object>? InvalidFieldConverter { get; set; }
    }
}

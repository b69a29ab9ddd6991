/*
 * Enum whose instances carry a font name set through the constructor; GetByName and GetAll narrow
 * the shared registry lookups to NorrorelFont.
 */
using System.Collections.Generic;

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelFont : NorrorelEnum
{
    #region Properties

    public string FontName { get; set; }
    #endregion

    #region Constructors

    public NorrorelFont(string fontName)
    {
        FontName = fontName;
    }
    #endregion

    #region Methods

    public static NorrorelFont GetByName(string name) { return GetByName<NorrorelFont>(name); }

    public static new List<NorrorelFont> GetAll() { return NorrorelEnum.GetAll<NorrorelFont>(); }
    #endregion
}

/*
 * Fixed list of ten models, each given a default translation text by attribute. Unlike most
 * sibling enums, this class declares no typed GetByName or GetAll wrappers.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums;

public class NorrorelModel : NorrorelEnum, IHasTranslateToken
{
    #region statics
    [DefaultTranslation("NRC")]
    public static NorrorelModel NRC;

    [DefaultTranslation("CNCPS")]
    public static NorrorelModel CNCPS;

    [DefaultTranslation("CVB")]
    public static NorrorelModel CVB;

    [DefaultTranslation("FiM")]
    public static NorrorelModel FiM;

    [DefaultTranslation("INRA")]
    public static NorrorelModel INRA;

    [DefaultTranslation("BR-Corte")]
    public static NorrorelModel BRCorte;

    [DefaultTranslation("GfE")]
    public static NorrorelModel GfE;

    [DefaultTranslation("EU law")]
    public static NorrorelModel EULaw;

    [DefaultTranslation("FEDIAF-AAFCO")]
    public static NorrorelModel FEDIAFAAFCO;

    [DefaultTranslation("DairySim")]
    public static NorrorelModel DairySim;


    #endregion

    public NorrorelTranslateToken TranslateToken { get; set; }
}

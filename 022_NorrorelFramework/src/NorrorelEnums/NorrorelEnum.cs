/*
 * Base for name-keyed enumeration objects that register into one static dictionary shared by every
 * subclass, keyed by type and then by name, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.NorrorelEnums;

public abstract partial class NorrorelEnum : IComparable, IHasDisplayValue, IHasImage
{
    #region Properties

    [Browsable(browsable: false)]
    public string Name { get; internal set; }

    [Browsable(browsable: false)]
    public virtual Type RegisterInternalAsType => null;

    /// <summary>
    /// Types implementing IHasTranslateToken show the translated token text, or Name when the token
    /// is null; all others show Name.
    /// </summary>
    public virtual string DisplayValue =>
        this is IHasTranslateToken hasTranslateToken ? (hasTranslateToken.TranslateToken?.TokenTranslatedValue ?? Name) : Name;
    public NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.FromText(DisplayValue);
    [Browsable(browsable: false)] public NorrorelImage Image { get; set; } = NorrorelImage.None;
    #endregion

    #region Public methods

    public override string ToString() { return Name; }

    #endregion

    #region Fields

    internal int EnumInternalEnumId { get; set; }
    private static int _internalEnumIdCounter = 0;

    protected internal static readonly Dictionary<Type, Dictionary<string, NorrorelEnum>> AllEnums = new();

    #endregion

    #region Methods

    protected void InternalSetName(string name)
    {
        Name = name;
    }

    #endregion
}

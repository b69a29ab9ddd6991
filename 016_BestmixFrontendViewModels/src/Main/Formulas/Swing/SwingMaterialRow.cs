/*
 * Wraps a material constraint and its top-level formula as one swing row. Display values such as
 * image, description, customer, status, site and version are derived from the constraint's
 * material on each read. The active flag, bounds, swing limits and deviation type are plain
 * settable values.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using System.ComponentModel;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Swing;

public class SwingMaterialRow : INotifyPropertyChanged
{
    private readonly Domain.DomainObjects.Formulas.Formula _topLevelFormula;
    private readonly MaterialConstraint _materialConstraint;

    public SwingMaterialRow(MaterialConstraint materialConstraint, Domain.DomainObjects.Formulas.Formula topLevelFormula)
    {
        _materialConstraint = materialConstraint;
        _topLevelFormula = topLevelFormula;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public NorrorelTypedId MaterialTypedId => _materialConstraint.MaterialTypedId;

    public NorrorelImage Image => FormulaMaterialImageHelper.GetImage(_materialConstraint, _topLevelFormula, Material.Image);

    public IMaterial Material => _materialConstraint.Material;

    /// <summary>
    /// The typed null cast picks the GetDescription overload that takes a CompositionValue, so no
    /// composition value is supplied.
    /// </summary>
    public string MaterialDescription => FormulaMaterialDescriptionHelper.GetDescription(_materialConstraint, (CompositionValue)null);

    /// <summary>
    /// Like the casts below, a material that does not implement IHasCustomer yields null here.
    /// </summary>
    public string Customer => (Material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;

    public string Status => (Material as IHasStatus)?.Status?.DescriptionOrNoDescription;

    /// <summary>
    /// Both the material and its Site are null-checked. A site-bearing material with a null Site yields null.
    /// </summary>
    public string Site => (Material as IHasSite)?.Site?.DescriptionOrNoDescription;

    public int? Version => (Material as IHasVersion)?.DisplayVersion;

    public bool Active { get; set; }

    public double? VisualLower { get; set; }

    public double? VisualUpper { get; set; }

    public string SwingDeviationTypeName { get; set; }

    public BestmixSwingDeviationType SwingDeviationType
    {
        // Only the name is stored. The getter resolves it through GetByName on each read, and
        // setting null stores a null name.
        get => BestmixSwingDeviationType.GetByName(SwingDeviationTypeName);
        set => SwingDeviationTypeName = value?.Name;
    }

    public double? VisualReferenceValue { get; set; }

    public double? VisualSwingMinimum { get; set; }

    public double? VisualSwingMaximum { get; set; }
}

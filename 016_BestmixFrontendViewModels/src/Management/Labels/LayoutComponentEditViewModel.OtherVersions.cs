// Auto-property versions of LayoutComponentEditViewModel members, moved here unchanged from LayoutComponentEditViewModel.GeneratePreview.cs
// (the PreviewSettings region), LayoutComponentEditViewModel.CombinationAndCompendium.cs (LayoutSettingsCombination, PreviewSettingsCombination)
// and LayoutComponentEditViewModel.RoundingFactors.cs (LayoutSettingsComposition). Other pieces (.cs, .Combination,
// .CompendiumAndComposition, .Ghs, .ServingSettingsAndText ...) declare the
// same properties as full properties with change notices, which the screens use; the two versions compete, so this file
// is left out of the build.
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Newtonsoft.Json;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;

using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TextParsing;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Reporting.Labeling.Builders.Html;
using Bestmix.Reporting.Labeling.Builders.Xml;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Bestmix.Reporting.Labeling.Builders;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.ListObjects;

using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

#endregion

namespace Bestmix.Frontend.ViewModels.Management.Labels;

public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>, IHasTabIndexValidation, IHasVersionLinkedToProduct,
                                                    IHasIncludedProductionOrders
{
    #region PreviewSettings

    /// <summary>
    /// Every property here is a plain auto-property, so setting one raises no property change and a
    /// bound view does not update by itself.
    /// </summary>
    public NorrorelTranslateToken PreviewSettingsToken    { get; set; }

    /// <summary>
    /// The preview text starts as null, and ShowAsXml starts as false.
    /// </summary>
    public string              PreviewText             { get; set; }

    public bool                ShowAsXml               { get; set; }


    #region Fields for the LayoutAllergens component

    /// <summary>
    /// The allergens settings start as null, because nothing in these declarations creates a
    /// settings object.
    /// </summary>
    public LayoutSettingsAllergens LayoutSettingsAllergens { get; set; }

    #endregion


    #region Fields for the LayoutAnalysis component

    /// <summary>
    /// Each component group below pairs a bool flag, which stays false until it is set, with
    /// settings objects that start as null.
    /// </summary>
    public bool                    IsAnalysisLayoutComponent { get; set; }

    /// <summary>
    /// The flag and the two settings objects of a group are set independently; nothing here keeps
    /// them in step with one another.
    /// </summary>
    public LayoutSettingsAnalysis  LayoutSettingsAnalysis    { get; set; }
    public PreviewSettingsAnalysis PreviewSettingsAnalysis   { get; set; }

    #endregion


    #region Fields for the LayoutClaim component

    public bool                 IsClaimLayoutComponent { get; set; }
    
    public LayoutSettingsClaim  LayoutSettingsClaim    { get; set; }

    public PreviewSettingsClaim PreviewSettingsClaim   { get; set; }

    #endregion

    #region Fields for the LayoutCombination component

    /// <summary>
    /// The Combination group has no layout settings in this region; LayoutSettingsCombination is
    /// declared further down.
    /// </summary>
    public bool                     IsCombinationLayoutComponent { get; set; }

    public PreviewSettingsCombination  PreviewSettingsCombination { get; set; }

    #endregion


    #region Fields for the LayoutCompendium component

    public bool                      IsCompendiumLayoutComponent      { get; set; }

    public LayoutSettingsCompendium  LayoutSettingsCompendium { get; set; }

    public PreviewSettingsCompendium PreviewSettingsCompendium { get; set; }

    #endregion

    #region Fields for the LayoutComposition component

    public bool                      IsCompositionLayoutComponent          { get; set; }

    public LayoutSettingsComposition LayoutSettingsComposition             { get; set; }

    public PreviewSettingsComposition PreviewSettingsComposition           { get; set; }
    /// <summary>
    /// This is computed on each read and is true only when both Header.Layout and Format.Layout
    /// equal Columns. Example: Header Columns with Format Columns gives true, and Header Columns
    /// with any other Format layout gives false. When LayoutSettingsComposition is null, the first
    /// ?. comparison tests null against Columns, so the result is false. Header and Format are read
    /// without a null check, so both must be set whenever the settings object is set.
    /// </summary>
    public bool IsCompositionColumnsFormat => LayoutSettingsComposition?.Header.Layout  == CompositionLayoutSettings.Columns 
                                                                        && LayoutSettingsComposition?.Format.Layout == CompositionLayoutSettings.Columns;

    #endregion

    #region Fields for the LayoutConditionalText component

    /// <summary>
    /// Conditional text settings and their preview start as null, the same as in the other groups.
    /// </summary>
    public bool                      IsConditionalTextLayoutComponent          { get; set; }

    public LayoutSettingsConditionalText LayoutSettingsConditionalText             { get; set; }

    public PreviewSettingsConditionalText PreviewSettingsConditionalText           { get; set; }

    #endregion


    #region Fields for the LayoutGhs component

    /// <summary>
    /// The Ghs flag and its layout and preview settings follow the same pattern of a false flag and
    /// null settings.
    /// </summary>
    public bool                      IsGhsLayoutComponent          { get; set; }

    public LayoutSettingsGhs         LayoutSettingsGhs             { get; set; }
    public PreviewSettingsGhs        PreviewSettingsGhs            { get; set; }

    #endregion

    #region Fields for the LayoutPackaging component

    public bool                 IsPackagingLayoutComponent { get; set; }

    public LayoutSettingsPackaging LayoutSettingsPackaging { get; set; }
    public PreviewSettingsPackaging PreviewSettingsPackaging { get; set; }

    #endregion

    #region Fields for the LayoutServing component

    /// <summary>
    /// The serving layout and preview settings are separate objects, so assigning one leaves the
    /// other as it was.
    /// </summary>
    public bool                     IsServingLayoutComponent { get; set; }

    public LayoutSettingsServing    LayoutSettingsServing    { get; set; }

    public PreviewSettingsServing   PreviewSettingsServing   { get; set; }

    #endregion

    #region Fields for the LayoutText component

    /// <summary>
    /// The text component group ends the region; each of its three members keeps its default until
    /// it is assigned.
    /// </summary>
    public bool                      IsTextLayoutComponent          { get; set; }

    public LayoutSettingsText        LayoutSettingsText             { get; set; }
    public PreviewSettingsText       PreviewSettingsText            { get; set; }

    #endregion

    #endregion


    #region from LayoutComponentEditViewModel.CombinationAndCompendium.cs

    /// <summary>
    /// The combination layout and preview settings both start as null.
    /// </summary>
    public LayoutSettingsCombination LayoutSettingsCombination { get; set; }
    public PreviewSettingsCombination PreviewSettingsCombination { get; set; }

    #endregion

    #region from LayoutComponentEditViewModel.RoundingFactors.cs

    /// <summary>
    /// This starts as null; the null! initializer only silences the nullable warning, so
    /// IsCompositionColumnsFormat reads false until a settings object is assigned.
    /// </summary>
    public LayoutSettingsComposition LayoutSettingsComposition { get; set; } = null!;

    #endregion
}

/*
 * Describes a report definition, keyed by its code and secured by its folder. DomainSubTypeName is
 * the one stored selector. ReportType, DomainType, the preview list types and their names, and
 * IsOverviewReport are all computed from it on read, which is why its setter announces each of
 * them. Two preview IDs, one for single-item previews and one for overview previews, are turned
 * into list objects through the list type that the current report type selects. The layout XML
 * lives inside a ReportDefinitionLayout that the constructor creates, and three Action properties
 * hold callbacks that refresh the previews and the designer.
 */
using Bestmix.Domain.DomainConstants;
namespace Bestmix.Domain.DomainObjects;

using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using NorrorelEnums;
using Blobs;
using DomainObjectInterfaces;
using ListObjects;
using Newtonsoft.Json;
using DomainTypes;
using TranslateTokens;

public sealed class ReportDefinition :
    DomainObjectWithCodeDescFolder,
    IHasDomainSubType<BestmixReportDefinitionType>,
    INorrorelReport,
    IReportDefinitionLayout
{
    #region Properties

    /// <summary>
    /// Creating the layout up front means ReportLayoutXml reads and writes reach a layout object
    /// from the start instead of finding Layout null.
    /// </summary>
    public ReportDefinition()
    {
        Layout = new ReportDefinitionLayout();
    }

    #region Properties: Overrides

    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(Code);

    /// <summary>
    /// Follows FolderId, so moving the definition to another folder changes its security key, which
    /// the FolderId setter announces.
    /// </summary>
    [JsonIgnore]
    public override string SecurityKey => CreateSecurityKey(FolderId);

    #endregion
    #region Properties: Not overwritable

    [ReadOnlyForExistingEntity]
    [Browsable(false)]
    [RequiredField]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.TOKEN_CONSTANT_Field_Folder))]
    public override int FolderId
    {
        get => base.FolderId;
        set
        {
            // Compares through the getter, that is base.FolderId, before writing to the base; this
            // override itself announces only SecurityKey.
            if (FolderId == value)
            {
                return;
            }

            base.FolderId = value;
            NotifyOfPropertyChange(nameof(SecurityKey));
        }
    }

    private ReportDefinitionLayout layout;

    /// <inheritdoc />
    [DatabaseField]
    [RefMapId(RefMappingIdentifier.ReportDefinition)]
    public ReportDefinitionLayout Layout
    {
        get => layout;
        set
        {
            // Uses object.Equals, so equality is whatever ReportDefinitionLayout defines; on a
            // change ReportLayoutXml is announced too because it reads through Layout.
            if (Equals(layout, value))
            {
                return;
            }

            layout = value;

            NotifyOfPropertyChange(nameof(ReportLayoutXml));
            NotifyOfPropertyChange(nameof(Layout));
        }
    }

    /// <inheritdoc />
    public string ReportLayoutXml
    {
        get => Layout?.Xml;
        set
        {
            if (string.Equals(ReportLayoutXml, value, StringComparison.Ordinal))
            {
                return;
            }

            // The value is stored in Layout.Xml; this property has no field of its own, so with
            // Layout null the value is not kept.
            if (Layout != null)
            {
                Layout.Xml = value;
            }
            NotifyOfPropertyChange(nameof(ReportLayoutXml));
        }
    }

    private int? previewEntityId;

    [NonDatabaseField]
    [FieldToken(nameof(BestmixToken.TOKEN_CONSTANT_Field_MainType))]
    [EnumNameField(nameof(ReportType))]
    [JsonIgnore]
    public string ReportTypeName => ReportType?.Name;

    /// <summary>
    /// Looked up by name from DomainSubTypeName on every read; it has no backing field.
    /// </summary>
    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.TOKEN_CONSTANT_Field_MainType))]
    public BestmixReportDefinitionType ReportType => BestmixReportDefinitionType.GetByName(DomainSubTypeName);

    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.TOKEN_CONSTANT_Field_PreviewItem))]
    [ProtectedField]
    public int? PreviewEntityId
    {
        get => previewEntityId;

        set
        {
            if (previewEntityId == value)
            {
                return;
            }

            previewEntityId = value;

            // PreviewEntity depends on this ID and on the list type, so it is announced here and
            // also from the DomainSubTypeName setter.
            NotifyOfPropertyChange(nameof(PreviewEntity));
            NotifyOfPropertyChange(nameof(PreviewEntityId));
        }
    }

    [JsonIgnore]
    public IListObject PreviewEntity => GetListObject(GetPreviewEntityListType, PreviewEntityId);

    [JsonIgnore]
    public Type GetPreviewEntityListType
    {
        get
        {
            // Product item reports preview a product master entry; every other report type uses
            // the list type of DomainType.
            if (ReportTypeName == BestmixReportDefinitionType.ProductItemReport.Name)
            {
                return BestmixDomainType.ProductMaster.ListObjectType;
            }

            return DomainType?.ListObjectType;
        }
    }

    [JsonIgnore]
    public string OverviewPreviewEntityDomainTypeName => GetOverviewPreviewEntityListType?.Name;

    [JsonIgnore]
    public Type GetOverviewPreviewEntityListType
    {
        get
        {
            // Ration livestock feeding reports take overview preview items from the configuration
            // list type, a different special case from GetPreviewEntityListType, so the two
            // preview IDs can point at different domains.
            if (ReportTypeName == BestmixReportDefinitionType.RationLivestockFeedingReport.Name)
            {
                return BestmixDomainType.Configuration.ListObjectType;
            }

            return DomainType?.ListObjectType;
        }
    }

    [JsonIgnore]
    public string PreviewEntityDomainTypeName
    {
        get
        {
            // Follows the same rule as GetPreviewEntityListType, so this name matches the list
            // type used to resolve PreviewEntity.
            if (ReportTypeName == BestmixReportDefinitionType.ProductItemReport.Name)
            {
                return BestmixDomainType.ProductMaster.Name;
            }

            return DomainTypeName;
        }
    }

    /// <summary>
    /// Backing field of OverviewPreviewEntityId.
    /// </summary>
    private int? overviewItemId;


    /// <summary>
    /// The item that can be used for a preview of the layout. The item corresponds with the product or order that the document is based on
    /// </summary>
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.TOKEN_CONSTANT_Field_PreviewItem))]
    [ProtectedField]
    public int? OverviewPreviewEntityId
    {
        get => overviewItemId;

        set
        {
            if (overviewItemId == value)
            {
                return;
            }

            overviewItemId = value;

            NotifyOfPropertyChange(nameof(OverviewPreviewEntity));
            NotifyOfPropertyChange(nameof(OverviewPreviewEntityId));
        }
    }

    [JsonIgnore]
    public IListObject OverviewPreviewEntity => GetListObject(GetOverviewPreviewEntityListType, OverviewPreviewEntityId);

    /// <summary>
    /// Null when no report type is set (the cast to DomainType throws on a null type).
    /// </summary>
    [NonDatabaseField]
    [JsonIgnore]
    [EnumNameField(nameof(DomainType))]
    public string DomainTypeName => ReportType is null ? null : DomainType.Name;

    /// <summary>
    /// Obtained by casting ReportType, so the report type object itself serves as the domain type.
    /// </summary>
    [FieldToken(nameof(BestmixToken.TOKEN_CONSTANT_Field_SubType))]
    [JsonIgnore]
    public NorrorelDomainType DomainType => (NorrorelDomainType)ReportType;

    private int reportLanguageId;

    /// <summary>
    /// Unlike the preview IDs, it carries JsonIgnore and no DatabaseField attribute; ReportLanguage
    /// is resolved from it on each read.
    /// </summary>
    [FieldToken(nameof(BestmixToken.TOKEN_CONSTANT_Field_ReportLanguage))]
    [JsonIgnore]
    public int ReportLanguageId
    {
        get => reportLanguageId;
        set
        {
            if (reportLanguageId == value)
            {
                return;
            }

            reportLanguageId = value;
            NotifyOfPropertyChange(nameof(ReportLanguage));
            NotifyOfPropertyChange(nameof(ReportLanguageId));
        }
    }

    [JsonIgnore]
    public ListDataLanguage ReportLanguage => GetListObject<ListDataLanguage>(ReportLanguageId);

    /// <summary>
    /// Asks ReportType, which is recomputed from DomainSubTypeName, so that setter announces this
    /// too.
    /// </summary>
    [JsonIgnore]
    public bool IsOverviewReport => ReportType.IsOverviewReport();

    private NorrorelReportDataSource dataSource;

    [JsonIgnore]
    public NorrorelReportDataSource DataSource
    {
        get => dataSource;
        set
        {
            if (Equals(dataSource, value))
            {
                return;
            }

            dataSource = value;
            NotifyOfPropertyChange(nameof(DataSource));
        }
    }

    /// <summary>
    /// Starts as an empty set so a new instance never returns null; adding or removing items acts
    /// on the set directly and does not pass through this setter.
    /// </summary>
    private DataBindableHashSet<string> excludedDataSourceCategories = new DataBindableHashSet<string>();

    [DatabaseField]
    public DataBindableHashSet<string> ExcludedDataSourceCategories
    {
        get => excludedDataSourceCategories;
        set
        {
            if (Equals(excludedDataSourceCategories, value))
            {
                return;
            }

            excludedDataSourceCategories = value;
            NotifyOfPropertyChange(nameof(ExcludedDataSourceCategories));
        }
    }

    private Action updateExternalPreview;

    [JsonIgnore]
    public Action UpdateExternalPreview
    {
        get => updateExternalPreview;
        set
        {
            // Delegate equality compares target and method list, so assigning an equal delegate,
            // the same method on the same target, raises no notification.
            if (Equals(updateExternalPreview, value))
            {
                return;
            }

            updateExternalPreview = value;
            NotifyOfPropertyChange(nameof(UpdateExternalPreview));
        }
    }

    private Action updateInternalPreview;

    [JsonIgnore]
    public Action UpdateInternalPreview
    {
        get => updateInternalPreview;
        set
        {
            if (Equals(updateInternalPreview, value))
            {
                return;
            }

            updateInternalPreview = value;
            NotifyOfPropertyChange(nameof(UpdateInternalPreview));
        }
    }

    private Action updateDesigner;

    [JsonIgnore]
    public Action UpdateDesigner
    {
        get => updateDesigner;
        set
        {
            if (Equals(updateDesigner, value))
            {
                return;
            }

            updateDesigner = value;
            NotifyOfPropertyChange(nameof(UpdateDesigner));
        }
    }
    #endregion
    #region Properties: Both

    private string domainSubTypeName;

    /// <inheritdoc />
    [RequiredField]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.TOKEN_CONSTANT_Field_Type))]
    [EnumNameField(nameof(DomainSubType))]
    [ReadOnlyForExistingEntity]
    [ProtectedField]
    public string DomainSubTypeName
    {
        get => domainSubTypeName;
        set
        {
            // Ordinal comparison is case-sensitive, so a change of case alone counts as a change.
            if (string.Equals(domainSubTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            // Every member computed from this name is announced because each one is recomputed on
            // read; DomainSubType and DomainSubTypeName go last.
            domainSubTypeName = value;

            //update all enums with this domaintype

            NotifyOfPropertyChange(nameof(ReportType));
            NotifyOfPropertyChange(nameof(ReportTypeName));

            NotifyOfPropertyChange(nameof(GetPreviewEntityListType));
            NotifyOfPropertyChange(nameof(PreviewEntity));
            NotifyOfPropertyChange(nameof(GetOverviewPreviewEntityListType));
            NotifyOfPropertyChange(nameof(OverviewPreviewEntityDomainTypeName));
            NotifyOfPropertyChange(nameof(OverviewPreviewEntity));
            NotifyOfPropertyChange(nameof(PreviewEntityDomainTypeName));
            NotifyOfPropertyChange(nameof(DomainType));
            NotifyOfPropertyChange(nameof(DomainTypeName));
            NotifyOfPropertyChange(nameof(IsOverviewReport));

            NotifyOfPropertyChange(nameof(DomainSubType));
            NotifyOfPropertyChange(nameof(DomainSubTypeName));
        }
    }

    /// <summary>
    /// Resolved from the same name string as ReportType, but through
    /// NorrorelDomainSubType.GetByName.
    /// </summary>
    [OverviewField(10)]
    [JsonIgnore]
    [FieldToken(nameof(BestmixToken.TOKEN_CONSTANT_Field_Type))]
    public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);

    #endregion
    #endregion
}

/*
 * Holds a label definition: the ids of the declaration, alternative, nutrient, reference-intake
 * nutrient, product master, product version and equation records it uses, plus its own layout,
 * print settings and export XML collections. Each setter returns early when the new value equals
 * the current one. Otherwise it stores the value and raises change notifications for that property
 * and for every computed property that reads it. The lookup properties hold no state of their own
 * and resolve the current id through GetListObject on each read. The data source, preview and
 * designer callbacks and the possible-versions list are runtime state: they carry JsonIgnore and
 * no DatabaseField attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
  public sealed class LabelDefinition : DomainObjectWithCodeDescFolder, ILabel, INorrorelReport, IHasEquation
  {
    #region Fields

    private LabelDefinitionLayout _layout;
    private int? _declarationSetId;
    private int? _alternativeSetId;
    private int? _nutrientSetId;
    private int? _nutrientSetForRiId;
    private int? _productMasterId;
    private int? _productId;
    private LabelDataSource _dataSource;
    private Action _updateExternalPreview;
    private Action _updateInternalPreview;
    private Action _updateDesigner;
    private LabelPrintSettings _printSettings;
    private ExportXMLStructureCollection _exportXmlStructure;
    private ExportXMLLayoutCollection _exportXmlLayout;
    private int? _equationId;
    /// <summary>
    /// Starts as an empty list so Product can search it on a fresh instance before any versions are
    /// assigned.
    /// </summary>
    private List<ListProduct> _possibleVersions = new List<ListProduct>();

    #endregion

    #region Properties

    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(Code);

    [JsonIgnore]
    public override string SecurityKey => CreateSecurityKey(FolderId);

    [DatabaseField]
    [RefMapId(86)]
    public LabelDefinitionLayout Layout
    {
      get => _layout;
      set
      {
        // The early return means assigning the same layout again raises no notifications.
        if (Equals(_layout, value))
          return;

        _layout = value;
        // ReportLayoutXml reads through Layout, so replacing the layout object can change its
        // value even though ReportLayoutXml itself was not set.
        NotifyOfPropertyChange(nameof(ReportLayoutXml));
        NotifyOfPropertyChange(nameof(Layout));
      }
    }

    public string ReportLayoutXml
    {
      get => Layout?.Xml;
      set
      {
        // The comparison uses the getter, so when Layout is null a null value returns early. A
        // non-null value is not stored anywhere in that case, but the notification is still
        // raised.
        if (string.Equals(ReportLayoutXml, value))
          return;

        if (Layout != null)
          Layout.Xml = value;

        NotifyOfPropertyChange(nameof(ReportLayoutXml));
      }
    }

    [RequiredField]
    [DatabaseField]
    public int? DeclarationSetId
    {
      get => _declarationSetId;
      set
      {
        // Lifted int? equality treats two nulls as equal and null versus any number as different,
        // so clearing or setting the id always notifies.
        if (_declarationSetId == value)
          return;

        _declarationSetId = value;
        // DeclarationSet and DeclarationIds are both computed from this id, so bound views refresh
        // them together with the id.
        NotifyOfPropertyChange(nameof(DeclarationSet));
        NotifyOfPropertyChange(nameof(DeclarationIds));
        NotifyOfPropertyChange(nameof(DeclarationSetId));
      }
    }

    [JsonIgnore]
    [RequiredField]
    [FieldToken("Field_DeclarationSet")]
    public ListDeclarationSet DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId, true);

    [DatabaseField]
    public int? AlternativeSetId
    {
      get => _alternativeSetId;
      set
      {
        if (_alternativeSetId == value)
          return;

        _alternativeSetId = value;
        // DeclarationIds also carries the alternative set id, so it has to refresh here as well as
        // in the declaration setter.
        NotifyOfPropertyChange(nameof(AlternativeSet));
        NotifyOfPropertyChange(nameof(DeclarationIds));
        NotifyOfPropertyChange(nameof(AlternativeSetId));
      }
    }

    [JsonIgnore]
    [FieldToken("Field_AlternativeSet")]
    public ListAlternativeSet AlternativeSet => GetListObject<ListAlternativeSet>(AlternativeSetId, true);

    [DatabaseField]
    public int? NutrientSetId
    {
      get => _nutrientSetId;
      set
      {
        if (_nutrientSetId == value)
          return;

        _nutrientSetId = value;
        NotifyOfPropertyChange(nameof(NutrientSet));
        NotifyOfPropertyChange(nameof(NutrientSetId));
      }
    }

    [JsonIgnore]
    [FieldToken("Field_NutrientSet")]
    public ListNutrientSet NutrientSet => GetListObject<ListNutrientSet>(NutrientSetId, true);

    [DatabaseField]
    public int? NutrientSetForRiId
    {
      get => _nutrientSetForRiId;
      set
      {
        if (_nutrientSetForRiId == value)
          return;

        _nutrientSetForRiId = value;
        NotifyOfPropertyChange(nameof(NutrientSetForRi));
        NotifyOfPropertyChange(nameof(NutrientSetForRiId));
      }
    }

    [JsonIgnore]
    [FieldToken("Field_NutrientSetForRi")]
    public ListNutrientSet NutrientSetForRi => GetListObject<ListNutrientSet>(NutrientSetForRiId, true);

    [DatabaseField]
    public int? ProductMasterId
    {
      get => _productMasterId;
      set
      {
        if (_productMasterId == value)
          return;

        _productMasterId = value;
        NotifyOfPropertyChange(nameof(ProductMaster));
        NotifyOfPropertyChange(nameof(ProductMasterId));
      }
    }

    [JsonIgnore]
    [FieldToken("Field_Product")]
    public ListProductMaster ProductMaster => GetListObject<ListProductMaster>(ProductMasterId, true);

    [DatabaseField]
    public int? ProductId
    {
      get => _productId;
      set
      {
        if (_productId == value)
          return;

        _productId = value;
        NotifyOfPropertyChange(nameof(Product));
        NotifyOfPropertyChange(nameof(ProductId));
      }
    }

    [JsonIgnore]
    public List<ListProduct> PossibleVersions
    {
      get => _possibleVersions;
      set
      {
        if (Equals(_possibleVersions, value))
          return;

        _possibleVersions = value;
        // Product searches this list first, so a new list can change which object Product returns
        // even when ProductId stays the same.
        NotifyOfPropertyChange(nameof(Product));
        NotifyOfPropertyChange(nameof(PossibleVersions));
      }
    }

    [JsonIgnore]
    [FieldToken("Field_Version")]
    public ListProduct Product => PossibleVersions.SingleOrDefault(x => x.Id == ProductId) ?? GetListObject<ListProduct>(ProductId, true);

    [JsonIgnore]
    public LabelDataSource DataSource
    {
      get => _dataSource;
      set
      {
        // Assigning a new data source raises notifications under both names, so bindings through
        // the class and through the interface both see it.
        if (Equals(_dataSource, value))
          return;

        _dataSource = value;
        // Raised under the explicit interface member's full name so that listeners bound through
        // INorrorelReport also refresh.
        NotifyOfPropertyChange("Norrorel.Framework.Reporting.INorrorelReport.DataSource");
        NotifyOfPropertyChange(nameof(DataSource));
      }
    }

    [JsonIgnore]
    NorrorelReportDataSource INorrorelReport.DataSource
    {
      get => DataSource;
      set
      {
        // The cast in the next assignment throws if value is a NorrorelReportDataSource that is
        // not a LabelDataSource. A null value passes the cast.
        if (Equals(((INorrorelReport) this).DataSource, value))
          return;

        // This goes through the public setter, which handles the equality check again and raises
        // both notifications.
        DataSource = (LabelDataSource) value;
        NotifyOfPropertyChange("Norrorel.Framework.Reporting.INorrorelReport.DataSource");
      }
    }

    [JsonIgnore]
    public Action UpdateExternalPreview
    {
      get => _updateExternalPreview;
      set
      {
        // Static Equals on delegates compares their target and method lists, so a new delegate
        // over the same method and target counts as unchanged and raises no notification.
        if (Equals(_updateExternalPreview, value))
          return;

        _updateExternalPreview = value;
        NotifyOfPropertyChange(nameof(UpdateExternalPreview));
      }
    }

    [JsonIgnore]
    public Action UpdateInternalPreview
    {
      get => _updateInternalPreview;
      set
      {
        if (Equals(_updateInternalPreview, value))
          return;

        _updateInternalPreview = value;
        NotifyOfPropertyChange(nameof(UpdateInternalPreview));
      }
    }

    [JsonIgnore]
    public Action UpdateDesigner
    {
      get => _updateDesigner;
      set
      {
        if (Equals(_updateDesigner, value))
          return;

        _updateDesigner = value;
        NotifyOfPropertyChange(nameof(UpdateDesigner));
      }
    }

    [DatabaseField]
    [RefMapId(103)]
    public LabelPrintSettings PrintSettings
    {
      get => _printSettings;
      set
      {
        if (Equals(_printSettings, value))
          return;

        _printSettings = value;
        // Print settings are persisted and, like Layout, are created by the constructor, so they
        // are non-null on a new instance.
        NotifyOfPropertyChange(nameof(PrintSettings));
      }
    }

    [JsonIgnore]
    public LabelDeclaration DeclarationIds => new LabelDeclaration(DeclarationSetId ?? 0, AlternativeSetId);

    [DatabaseField]
    [RefMapId(104)]
    public ExportXMLStructureCollection ExportXMLStructure
    {
      get => _exportXmlStructure;
      set
      {
        if (Equals(_exportXmlStructure, value))
          return;

        _exportXmlStructure = value;
        NotifyOfPropertyChange(nameof(ExportXMLStructure));
      }
    }

    [DatabaseField]
    [RefMapId(105)]
    public ExportXMLLayoutCollection ExportXMLLayout
    {
      get => _exportXmlLayout;
      set
      {
        if (Equals(_exportXmlLayout, value))
          return;

        _exportXmlLayout = value;
        NotifyOfPropertyChange(nameof(ExportXMLLayout));
      }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    public int? EquationId
    {
      get => _equationId;
      set
      {
        if (_equationId == value)
          return;

        _equationId = value;
        // Equation is looked up from this id, so it is notified before the id itself, following
        // the order used by the other id setters.
        NotifyOfPropertyChange(nameof(Equation));
        NotifyOfPropertyChange(nameof(EquationId));
      }
    }

    [JsonIgnore]
    public ListEquation Equation => GetListObject<ListEquation>(EquationId, true);

    #endregion

    #region Constructor

    public LabelDefinition()
    {
      // The assignments go through the property setters, so each one raises its change
      // notifications. Layout, both export collections and the print settings start as fresh empty
      // objects rather than null.
      Layout = new LabelDefinitionLayout();
      ExportXMLStructure = new ExportXMLStructureCollection();
      ExportXMLLayout = new ExportXMLLayoutCollection();
      PrintSettings = new LabelPrintSettings();
    }

    #endregion
  }
}

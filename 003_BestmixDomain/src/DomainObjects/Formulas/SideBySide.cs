/*
 * Holds one side-by-side comparison of formulas as a bindable domain object: three row collections
 * (composition, analysis, parameter), a chosen composition column and analysis column, and decimal
 * settings. Each setter returns early when the value is unchanged. Otherwise it notifies the
 * property and every property computed from it, so bindings refresh derived values such as
 * DomainKey or the enum lookups. Row values are linked to their owner only by
 * SetSideBySideReference, which has to run after rows are assigned or loaded and before anything
 * reads those links.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.WorkingCopies;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.DomainObjects.Formulas
{
  public class SideBySide : DomainObject, IHasSubWorkingCopies
  {
    /// <summary>
    /// All four collections start empty rather than null, so SetSideBySideReference and bindings
    /// can enumerate a freshly constructed instance.
    /// </summary>
    public SideBySide()
    {
      Id = 1;
      CompositionRows = new OverwritableCollection<SideBySideCompositionRow>();
      AnalysisRows = new OverwritableCollection<SideBySideAnalysisRow>();
      ParameterRows = new OverwritableCollection<SideBySideParameterRow>();
      SubWorkingCopies = new OverwritableCollection<SubWorkingCopy>();
    }

    [JsonIgnore]
    public override string SecurityKey => Norrorel.Framework.Constants.SECURITYKEYNONE;

    /// <summary>
    /// Composition and analysis values get a back-reference to this object, while parameter values
    /// instead receive their row's ParameterId. None of the collection setters do this, so
    /// replacing CompositionRows, AnalysisRows or ParameterRows leaves the new values unlinked
    /// until this is called again. A row whose Values is null makes the loop throw a
    /// NullReferenceException.
    /// </summary>
    public void SetSideBySideReference()
    {
      foreach (var row in CompositionRows)
      {
        foreach (var value in row.Values)
        {
          value.SideBySide = this;
        }
      }

      foreach (var row in AnalysisRows)
      {
        foreach (var value in row.Values)
        {
          value.SideBySide = this;
        }
      }

      foreach (var row in ParameterRows)
      {
        foreach (var value in row.Values)
        {
          value.ParameterId = row.ParameterId;
        }
      }
    }

    #region DomainKey

    /// <summary>
    /// The key depends only on FormulaDomainTypeName, so two instances with the same formula domain
    /// type produce the same DomainKey whatever their rows hold.
    /// </summary>
    public override string DomainKey => OverwritableObject.CreateDomainKey(FormulaDomainTypeName);

    /// <summary>
    /// Domain type of formula as collection of three methodological domain types (Formula project concept).
    /// </summary>
    [DomainKeyField(1)]
    [JsonProperty(PropertyName = "DT")]
    [EnumNameField(nameof(FormulaDomainType))]
    public string FormulaDomainTypeName
    {
      get => _formulaDomain;
      set
      {
        if (string.Equals(_formulaDomain, value, StringComparison.Ordinal))
          return;

        _formulaDomain = value;

        // DomainKey and FormulaDomainType are both computed from this name, so they are notified
        // alongside it.
        NotifyOfPropertyChange(() => DomainKey);
        NotifyOfPropertyChange(() => FormulaDomainType);
        NotifyOfPropertyChange(() => FormulaDomainTypeName);
      }
    }
    private string _formulaDomain;

    [JsonProperty(PropertyName = "HC")]
    public bool HasConcentrates
    {
      get => _hasConcentrates;
      set
      {
        if (_hasConcentrates == value)
          return;

        _hasConcentrates = value;

        NotifyOfPropertyChange(() => HasConcentrates);
      }
    }
    private bool _hasConcentrates;

    /// <summary>
    /// Domain type of formula as collection of three methodological domain types (Formula project concept).
    /// </summary>
    [JsonIgnore]
    public NorrorelDomainType FormulaDomainType => NorrorelDomainType.GetByName(FormulaDomainTypeName);

    #endregion

    /// <summary>
    /// Setting TypeName for translated enum
    /// </summary>
    [JsonProperty(PropertyName = "CT")]
    [EnumNameField(nameof(CompositionValueType))]
    public string CompositionValueTypeName
    {
      get => _compositionValueTypeName;
      set
      {
        if (string.Equals(_compositionValueTypeName, value, StringComparison.Ordinal))
          return;

        _compositionValueTypeName = value;

        // CompositionValueTypeDto is also derived from this name, together with TranslatedEnumKey,
        // so it is notified here as well as the parsed CompositionValueType.
        NotifyOfPropertyChange(() => CompositionValueType);
        NotifyOfPropertyChange(() => CompositionValueTypeDto);
        NotifyOfPropertyChange(() => CompositionValueTypeName);
      }
    }
    /// <summary>
    /// Defaults to the Amount column's name, so CompositionValueType resolves to Amount until
    /// another name is set.
    /// </summary>
    private string _compositionValueTypeName = BestmixSideBySideCompositionColumn.Amount.Name;

    [JsonIgnore]
    public BestmixSideBySideCompositionColumn CompositionValueType =>
        BestmixSideBySideCompositionColumn.GetByName(CompositionValueTypeName);

    /// <summary>
    /// Dto value for certain enum with same name. Translation will only occur, if TranslatedEnumKey was set.
    /// </summary>
    [JsonIgnore]
    public BestmixSideBySideCompositionColumn CompositionValueTypeDto => FormulaProjectTranslatedEnumHelper.TranslatedEnumTracker
            .GetTranslatedSideBySideCompositionColumnType(TranslatedEnumKey, CompositionValueTypeName);

    /// <summary>
    /// Only needed for dto simulation, if no translation should happen, property has to stay null
    /// </summary>
    [JsonIgnore]
    public string TranslatedEnumKey
    {
      get => _translatedEnumKey;
      set
      {
        if (string.Equals(_translatedEnumKey, value, StringComparison.Ordinal))
          return;

        _translatedEnumKey = value;

        // Only the Dto lookup reads the key; CompositionValueType is parsed from the name alone
        // and needs no notification here.
        NotifyOfPropertyChange(() => CompositionValueTypeDto);
        NotifyOfPropertyChange(() => TranslatedEnumKey);
      }
    }
    private string _translatedEnumKey;

    [JsonProperty(PropertyName = "AT")]
    [EnumNameField(nameof(AnalysisValueType))]
    public string AnalysisValueTypeName
    {
      get => _analysisValueTypeName;
      set
      {
        if (string.Equals(_analysisValueTypeName, value, StringComparison.Ordinal))
          return;

        _analysisValueTypeName = value;

        NotifyOfPropertyChange(() => AnalysisValueType);
        NotifyOfPropertyChange(() => AnalysisValueTypeName);
      }
    }
    /// <summary>
    /// Defaults to the Value column's name, so AnalysisValueType resolves to Value until changed.
    /// </summary>
    private string _analysisValueTypeName = BestmixSideBySideAnalysisColumn.Value.Name;

    [JsonIgnore]
    public BestmixSideBySideAnalysisColumn AnalysisValueType =>
        BestmixSideBySideAnalysisColumn.GetByName(AnalysisValueTypeName);

    [JsonProperty(PropertyName = "SWC")]
    public OverwritableCollection<SubWorkingCopy> SubWorkingCopies
    {
      get => _subWorkingCopies;
      set
      {
        if (Equals(_subWorkingCopies, value))
          return;

        _subWorkingCopies = value;
        // Raised under the explicit interface member's full name too, so listeners bound through
        // IHasSubWorkingCopies see the change as well as those bound to the public property.
        NotifyOfPropertyChange("Norrorel.Framework.WorkingCopies.IHasSubWorkingCopies.SubWorkingCopies");
        NotifyOfPropertyChange(() => SubWorkingCopies);
      }
    }
    private OverwritableCollection<SubWorkingCopy> _subWorkingCopies;

    [JsonIgnore]
    IEnumerable<SubWorkingCopy> IHasSubWorkingCopies.SubWorkingCopies => SubWorkingCopies;

    [JsonProperty(PropertyName = "CRows")]
    public OverwritableCollection<SideBySideCompositionRow> CompositionRows
    {
      get => _compositionRows;
      set
      {
        if (Equals(_compositionRows, value))
          return;

        _compositionRows = value;

        NotifyOfPropertyChange(() => CompositionRows);
      }
    }
    private OverwritableCollection<SideBySideCompositionRow> _compositionRows;

    [JsonProperty(PropertyName = "ARows")]
    public OverwritableCollection<SideBySideAnalysisRow> AnalysisRows
    {
      get => _analysisRows;
      set
      {
        if (Equals(_analysisRows, value))
          return;

        _analysisRows = value;

        NotifyOfPropertyChange(() => AnalysisRows);
      }
    }
    private OverwritableCollection<SideBySideAnalysisRow> _analysisRows;

    [JsonProperty(PropertyName = "PRows")]
    public OverwritableCollection<SideBySideParameterRow> ParameterRows
    {
      get => _parameterRows;
      set
      {
        if (Equals(_parameterRows, value))
          return;

        _parameterRows = value;

        NotifyOfPropertyChange(() => ParameterRows);
      }
    }
    private OverwritableCollection<SideBySideParameterRow> _parameterRows;

    public int? CompositionDecimals
    {
      get => _compositionDecimals;
      set
      {
        // Equals on boxed nullable ints compares values, so setting null over null or 2 over 2
        // raises no notification.
        if (Equals(_compositionDecimals, value))
          return;

        _compositionDecimals = value;

        NotifyOfPropertyChange(() => CompositionDecimals);
      }
    }
    private int? _compositionDecimals;
    public int? PriceValuesDecimals
    {
      get => _priceValuesDecimals;
      set
      {
        if (Equals(_priceValuesDecimals, value))
          return;

        _priceValuesDecimals = value;

        NotifyOfPropertyChange(() => PriceValuesDecimals);
      }
    }
    private int? _priceValuesDecimals;
  }
}

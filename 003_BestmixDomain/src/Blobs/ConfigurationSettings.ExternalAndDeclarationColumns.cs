/*
 * Keeps a block of on/off switches and text settings on the configuration blob, each in a private
 * field behind a property whose setter ignores unchanged values and otherwise calls
 * NotifyOfPropertyChange. The JsonProperty attributes set the short keys used when the blob is
 * written and read with Newtonsoft.Json, so renaming a property keeps its stored key, while
 * changing a key string stops earlier saved JSON from filling that property. The switches come in
 * groups for result parameters, external sums, external ratios, external combinations and
 * declarations, followed by import/export number formats, recipe-copy choices and a list of recipe
 * label settings. GetSelectViaOptionName turns an index from 0 to 4 into one of five option-name
 * properties. CopySubRecipesToNewVersion drives the computed IsUpdateExistingSubRecipesEnabled, so
 * its setter raises notifications for both.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;

namespace Bestmix.Domain.Blobs
{
  public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions
  {
    /// <summary>
    /// Heads the result-parameter group, whose keys all start with "RePa". The Value, Target,
    /// Minimum and Maximum switches that follow are separate flags: nothing here ties them to this
    /// one, so clearing ResultParameters leaves them as they were.
    /// </summary>
    [JsonProperty("RePa")]
    [DatabaseField]
    [FieldToken("UiLabel_ResultParameters")]
    public bool ResultParameters
    {
      get
      {
        return _resultParameters;
      }

      set
      {
        // The early return means a notification is raised only on a real change. For example,
        // assigning true when the field is already true raises nothing, so listeners never see a
        // change event that carries no change. Every setter in this file follows the same
        // guard-then-assign-then-notify order.
        if (_resultParameters == value)
        {
          return;
        }

        _resultParameters = value;
        // The field is assigned before NotifyOfPropertyChange is called, so a listener that reads
        // the property back during the notification gets the new value. Using nameof keeps the
        // raised name in step if the property is renamed.
        NotifyOfPropertyChange(nameof(ResultParameters));
      }
    }


    [JsonProperty("RePaVal")]
    [DatabaseField]
    [FieldToken("Field_Value")]
    public bool ResultParameterValue
    {
      get
      {
        return _resultParameterValue;
      }

      set
      {
        if (_resultParameterValue == value)
        {
          return;
        }

        _resultParameterValue = value;
        NotifyOfPropertyChange(nameof(ResultParameterValue));
      }
    }


    [JsonProperty("RePaTar")]
    [DatabaseField]
    [FieldToken("Field_Target")]
    public bool ResultParameterTarget
    {
      get
      {
        return _resultParameterTarget;
      }

      set
      {
        if (_resultParameterTarget == value)
        {
          return;
        }

        _resultParameterTarget = value;
        NotifyOfPropertyChange(nameof(ResultParameterTarget));
      }
    }


    /// <summary>
    /// The token "Field_Minimum" is also used on ExternalSumMinimum, ExternalRatioMinimum,
    /// ExternalCombinationMinimum and DeclarationMinimum, and "Field_Maximum" is reused the same
    /// way. A FieldToken value therefore does not identify a property on its own; the JSON key
    /// does.
    /// </summary>
    [JsonProperty("RePaMin")]
    [DatabaseField]
    [FieldToken("Field_Minimum")]
    public bool ResultParameterMinimum
    {
      get
      {
        return _resultParameterMinimum;
      }

      set
      {
        if (_resultParameterMinimum == value)
        {
          return;
        }

        _resultParameterMinimum = value;
        NotifyOfPropertyChange(nameof(ResultParameterMinimum));
      }
    }


    [JsonProperty("RePaMax")]
    [DatabaseField]
    [FieldToken("Field_Maximum")]
    public bool ResultParameterMaximum
    {
      get
      {
        return _resultParameterMaximum;
      }

      set
      {
        if (_resultParameterMaximum == value)
        {
          return;
        }

        _resultParameterMaximum = value;
        NotifyOfPropertyChange(nameof(ResultParameterMaximum));
      }
    }


    /// <summary>
    /// A single switch with key "Pri". It stands outside the external and declaration groups and
    /// has no related sub-switches.
    /// </summary>
    [JsonProperty("Pri")]
    [DatabaseField]
    [FieldToken("Field_Price")]
    public bool Price
    {
      get
      {
        return _price;
      }

      set
      {
        if (_price == value)
        {
          return;
        }

        _price = value;
        NotifyOfPropertyChange(nameof(Price));
      }
    }


    /// <summary>
    /// Heads the external-sum group, whose keys all start with "ExSu". Each ExternalSum* switch
    /// below is stored and raised on its own, so turning ExternalSum off leaves the sub-switches
    /// unchanged for whoever reads them next.
    /// </summary>
    [JsonProperty("ExSu")]
    [DatabaseField]
    [FieldToken("Field_ExternalSum")]
    public bool ExternalSum
    {
      get
      {
        return _externalSum;
      }

      set
      {
        if (_externalSum == value)
        {
          return;
        }

        _externalSum = value;
        NotifyOfPropertyChange(nameof(ExternalSum));
      }
    }


    /// <summary>
    /// Shares the token "Field_IngoingWeight_Unit" with ExternalRatioIngoingWeight. The two are
    /// kept apart by their keys, "ExSuIW" and "ExRaIW".
    /// </summary>
    [JsonProperty("ExSuIW")]
    [DatabaseField]
    [FieldToken("Field_IngoingWeight_Unit")]
    public bool ExternalSumIngoingWeight
    {
      get
      {
        return _externalSumIngoingWeight;
      }

      set
      {
        if (_externalSumIngoingWeight == value)
        {
          return;
        }

        _externalSumIngoingWeight = value;
        NotifyOfPropertyChange(nameof(ExternalSumIngoingWeight));
      }
    }


    [JsonProperty("ExSuCType")]
    [DatabaseField]
    [FieldToken("Field_ConstraintType")]
    public bool ExternalSumConstraintType
    {
      get
      {
        return _externalSumConstraintType;
      }

      set
      {
        if (_externalSumConstraintType == value)
        {
          return;
        }

        _externalSumConstraintType = value;
        NotifyOfPropertyChange(nameof(ExternalSumConstraintType));
      }
    }


    /// <summary>
    /// This is the only switch in the external-sum group with no FieldToken attribute. It is still
    /// serialized as "ExSuVType" and marked as a database field.
    /// </summary>
    [JsonProperty("ExSuVType")]
    [DatabaseField]
    public bool ExternalSumValueType
    {
      get
      {
        return _externalSumValueType;
      }

      set
      {
        if (_externalSumValueType == value)
        {
          return;
        }

        _externalSumValueType = value;
        NotifyOfPropertyChange(nameof(ExternalSumValueType));
      }
    }


    [JsonProperty("ExSuMin")]
    [DatabaseField]
    [FieldToken("Field_Minimum")]
    public bool ExternalSumMinimum
    {
      get
      {
        return _externalSumMinimum;
      }

      set
      {
        if (_externalSumMinimum == value)
        {
          return;
        }

        _externalSumMinimum = value;
        NotifyOfPropertyChange(nameof(ExternalSumMinimum));
      }
    }


    [JsonProperty("ExSuMax")]
    [DatabaseField]
    [FieldToken("Field_Maximum")]
    public bool ExternalSumMaximum
    {
      get
      {
        return _externalSumMaximum;
      }

      set
      {
        if (_externalSumMaximum == value)
        {
          return;
        }

        _externalSumMaximum = value;
        NotifyOfPropertyChange(nameof(ExternalSumMaximum));
      }
    }


    [JsonProperty("ExSuLo")]
    [DatabaseField]
    [FieldToken("Field_LowerLimit")]
    public bool ExternalSumLower
    {
      get
      {
        return _externalSumLower;
      }

      set
      {
        if (_externalSumLower == value)
        {
          return;
        }

        _externalSumLower = value;
        NotifyOfPropertyChange(nameof(ExternalSumLower));
      }
    }


    [JsonProperty("ExSuUp")]
    [DatabaseField]
    [FieldToken("Field_UpperLimit")]
    public bool ExternalSumUpper
    {
      get
      {
        return _externalSumUpper;
      }

      set
      {
        if (_externalSumUpper == value)
        {
          return;
        }

        _externalSumUpper = value;
        NotifyOfPropertyChange(nameof(ExternalSumUpper));
      }
    }


    [JsonProperty("ExSuSwMn")]
    [DatabaseField]
    [FieldToken("Field_SwingMin")]
    public bool ExternalSumSwingMinimum
    {
      get
      {
        return _externalSumSwingMinimum;
      }

      set
      {
        if (_externalSumSwingMinimum == value)
        {
          return;
        }

        _externalSumSwingMinimum = value;
        NotifyOfPropertyChange(nameof(ExternalSumSwingMinimum));
      }
    }


    [JsonProperty("ExSuSwMx")]
    [DatabaseField]
    [FieldToken("Field_SwingMax")]
    public bool ExternalSumSwingMaximum
    {
      get
      {
        return _externalSumSwingMaximum;
      }

      set
      {
        if (_externalSumSwingMaximum == value)
        {
          return;
        }

        _externalSumSwingMaximum = value;
        NotifyOfPropertyChange(nameof(ExternalSumSwingMaximum));
      }
    }


    /// <summary>
    /// The combined min/max switch is stored apart from ExternalSumMinimum and ExternalSumMaximum.
    /// Setting it does not change either of those, and setting them does not change it. The same
    /// holds for the LowerUpper and SwingMinMax switches against their single-limit partners.
    /// </summary>
    [JsonProperty("ExSuMinMax")]
    [DatabaseField]
    [FieldToken("Field_MinimumMaximum")]
    public bool ExternalSumMinMax
    {
      get
      {
        return _externalSumMinMax;
      }

      set
      {
        if (_externalSumMinMax == value)
        {
          return;
        }

        _externalSumMinMax = value;
        NotifyOfPropertyChange(nameof(ExternalSumMinMax));
      }
    }


    [JsonProperty("ExSuLoUp")]
    [DatabaseField]
    [FieldToken("Field_LowerUpperLimit")]
    public bool ExternalSumLowerUpper
    {
      get
      {
        return _externalSumLowerUpper;
      }

      set
      {
        if (_externalSumLowerUpper == value)
        {
          return;
        }

        _externalSumLowerUpper = value;
        NotifyOfPropertyChange(nameof(ExternalSumLowerUpper));
      }
    }


    [JsonProperty("ExSuSwMnMx")]
    [DatabaseField]
    [FieldToken("UiLabel_SwingMinSwingMax")]
    public bool ExternalSumSwingMinMax
    {
      get
      {
        return _externalSumSwingMinMax;
      }

      set
      {
        if (_externalSumSwingMinMax == value)
        {
          return;
        }

        _externalSumSwingMinMax = value;
        NotifyOfPropertyChange(nameof(ExternalSumSwingMinMax));
      }
    }


    /// <summary>
    /// Heads the external-ratio group, with keys starting "ExRa". It mirrors the external-sum group
    /// except that it has no value-type or swing switches. Each member is independent of
    /// ExternalRatio.
    /// </summary>
    [JsonProperty("ExRa")]
    [DatabaseField]
    [FieldToken("Field_ExternalRatio")]
    public bool ExternalRatio
    {
      get
      {
        return _externalRatio;
      }

      set
      {
        if (_externalRatio == value)
        {
          return;
        }

        _externalRatio = value;
        NotifyOfPropertyChange(nameof(ExternalRatio));
      }
    }


    [JsonProperty("ExRaIW")]
    [DatabaseField]
    [FieldToken("Field_IngoingWeight_Unit")]
    public bool ExternalRatioIngoingWeight
    {
      get
      {
        return _externalRatioIngoingWeight;
      }

      set
      {
        if (_externalRatioIngoingWeight == value)
        {
          return;
        }

        _externalRatioIngoingWeight = value;
        NotifyOfPropertyChange(nameof(ExternalRatioIngoingWeight));
      }
    }


    [JsonProperty("ExRaCType")]
    [DatabaseField]
    [FieldToken("Field_ConstraintType")]
    public bool ExternalRatioConstraintType
    {
      get
      {
        return _externalRatioConstraintType;
      }

      set
      {
        if (_externalRatioConstraintType == value)
        {
          return;
        }

        _externalRatioConstraintType = value;
        NotifyOfPropertyChange(nameof(ExternalRatioConstraintType));
      }
    }


    [JsonProperty("ExRaMin")]
    [DatabaseField]
    [FieldToken("Field_Minimum")]
    public bool ExternalRatioMinimum
    {
      get
      {
        return _externalRatioMinimum;
      }

      set
      {
        if (_externalRatioMinimum == value)
        {
          return;
        }

        _externalRatioMinimum = value;
        NotifyOfPropertyChange(nameof(ExternalRatioMinimum));
      }
    }


    [JsonProperty("ExRaMax")]
    [DatabaseField]
    [FieldToken("Field_Maximum")]
    public bool ExternalRatioMaximum
    {
      get
      {
        return _externalRatioMaximum;
      }

      set
      {
        if (_externalRatioMaximum == value)
        {
          return;
        }

        _externalRatioMaximum = value;
        NotifyOfPropertyChange(nameof(ExternalRatioMaximum));
      }
    }


    [JsonProperty("ExRaLo")]
    [DatabaseField]
    [FieldToken("Field_LowerLimit")]
    public bool ExternalRatioLower
    {
      get
      {
        return _externalRatioLower;
      }

      set
      {
        if (_externalRatioLower == value)
        {
          return;
        }

        _externalRatioLower = value;
        NotifyOfPropertyChange(nameof(ExternalRatioLower));
      }
    }


    [JsonProperty("ExRaUp")]
    [DatabaseField]
    [FieldToken("Field_UpperLimit")]
    public bool ExternalRatioUpper
    {
      get
      {
        return _externalRatioUpper;
      }

      set
      {
        if (_externalRatioUpper == value)
        {
          return;
        }

        _externalRatioUpper = value;
        NotifyOfPropertyChange(nameof(ExternalRatioUpper));
      }
    }


    [JsonProperty("ExRaMinMax")]
    [DatabaseField]
    [FieldToken("Field_MinimumMaximum")]
    public bool ExternalRatioMinMax
    {
      get
      {
        return _externalRatioMinMax;
      }

      set
      {
        if (_externalRatioMinMax == value)
        {
          return;
        }

        _externalRatioMinMax = value;
        NotifyOfPropertyChange(nameof(ExternalRatioMinMax));
      }
    }


    [JsonProperty("ExRaLoUp")]
    [DatabaseField]
    [FieldToken("Field_LowerUpperLimit")]
    public bool ExternalRatioLowerUpper
    {
      get
      {
        return _externalRatioLowerUpper;
      }

      set
      {
        if (_externalRatioLowerUpper == value)
        {
          return;
        }

        _externalRatioLowerUpper = value;
        NotifyOfPropertyChange(nameof(ExternalRatioLowerUpper));
      }
    }


    /// <summary>
    /// Heads the external-combination group, with keys starting "ExCo". It holds an
    /// ingredients-used switch and minimum, maximum and combined min/max switches, each stored
    /// separately.
    /// </summary>
    [JsonProperty("ExCo")]
    [DatabaseField]
    [FieldToken("Field_ExternalCombination")]
    public bool ExternalCombination
    {
      get
      {
        return _externalCombination;
      }

      set
      {
        if (_externalCombination == value)
        {
          return;
        }

        _externalCombination = value;
        NotifyOfPropertyChange(nameof(ExternalCombination));
      }
    }


    [JsonProperty("ExCoIngUse")]
    [DatabaseField]
    [FieldToken("Field_IngredientsUsed")]
    public bool ExternalCombinationIngredientsUsed
    {
      get
      {
        return _externalCombinationIngredientsUsed;
      }

      set
      {
        if (_externalCombinationIngredientsUsed == value)
        {
          return;
        }

        _externalCombinationIngredientsUsed = value;
        NotifyOfPropertyChange(nameof(ExternalCombinationIngredientsUsed));
      }
    }


    [JsonProperty("ExCoMin")]
    [DatabaseField]
    [FieldToken("Field_Minimum")]
    public bool ExternalCombinationMinimum
    {
      get
      {
        return _externalCombinationMinimum;
      }

      set
      {
        if (_externalCombinationMinimum == value)
        {
          return;
        }

        _externalCombinationMinimum = value;
        NotifyOfPropertyChange(nameof(ExternalCombinationMinimum));
      }
    }


    [JsonProperty("ExCoMax")]
    [DatabaseField]
    [FieldToken("Field_Maximum")]
    public bool ExternalCombinationMaximum
    {
      get
      {
        return _externalCombinationMaximum;
      }

      set
      {
        if (_externalCombinationMaximum == value)
        {
          return;
        }

        _externalCombinationMaximum = value;
        NotifyOfPropertyChange(nameof(ExternalCombinationMaximum));
      }
    }


    [JsonProperty("ExCoMinMax")]
    [DatabaseField]
    [FieldToken("Field_MinimumMaximum")]
    public bool ExternalCombinationMinMax
    {
      get
      {
        return _externalCombinationMinMax;
      }

      set
      {
        if (_externalCombinationMinMax == value)
        {
          return;
        }

        _externalCombinationMinMax = value;
        NotifyOfPropertyChange(nameof(ExternalCombinationMinMax));
      }
    }


    /// <summary>
    /// Heads the declaration group, with keys starting "Decl". Value, Target, Minimum, Maximum and
    /// Priority are independent flags, so Declaration does not gate them here.
    /// </summary>
    [JsonProperty("Decl")]
    [DatabaseField]
    [FieldToken("Navigation_Declaration")]
    public bool Declaration
    {
      get
      {
        return _declaration;
      }

      set
      {
        if (_declaration == value)
        {
          return;
        }

        _declaration = value;
        NotifyOfPropertyChange(nameof(Declaration));
      }
    }

    [JsonProperty("DeclVal")]
    [DatabaseField]
    [FieldToken("Value")]
    public bool DeclarationValue
    {
      get
      {
        return _declarationValue;
      }

      set
      {
        if (_declarationValue == value)
        {
          return;
        }

        _declarationValue = value;
        NotifyOfPropertyChange(nameof(DeclarationValue));
      }
    }


    [JsonProperty("DeclTar")]
    [DatabaseField]
    [FieldToken("Target")]
    public bool DeclarationTarget
    {
      get
      {
        return _declarationTarget;
      }

      set
      {
        if (_declarationTarget == value)
        {
          return;
        }

        _declarationTarget = value;
        NotifyOfPropertyChange(nameof(DeclarationTarget));
      }
    }


    [JsonProperty("DeclMin")]
    [DatabaseField]
    [FieldToken("Field_Minimum")]
    public bool DeclarationMinimum
    {
      get
      {
        return _declarationMinimum;
      }

      set
      {
        if (_declarationMinimum == value)
        {
          return;
        }

        _declarationMinimum = value;
        NotifyOfPropertyChange(nameof(DeclarationMinimum));
      }
    }


    [JsonProperty("DeclMax")]
    [DatabaseField]
    [FieldToken("Field_Maximum")]
    public bool DeclarationMaximum
    {
      get
      {
        return _declarationMaximum;
      }

      set
      {
        if (_declarationMaximum == value)
        {
          return;
        }

        _declarationMaximum = value;
        NotifyOfPropertyChange(nameof(DeclarationMaximum));
      }
    }


    [JsonProperty("DeclPrio")]
    [DatabaseField]
    [FieldToken("Field_Priority")]
    public bool DeclarationPriority
    {
      get
      {
        return _declarationPriority;
      }

      set
      {
        if (_declarationPriority == value)
        {
          return;
        }

        _declarationPriority = value;
        NotifyOfPropertyChange(nameof(DeclarationPriority));
      }
    }


    /// <summary>
    /// Unlike its neighbours, this property's key is the full word "Overview" rather than an
    /// abbreviation. Renaming the property is safe as long as that key string stays.
    /// </summary>
    [JsonProperty("Overview")]
    [DatabaseField]
    [FieldToken("Navigation_Overview")]
    public bool Overview
    {
      get
      {
        return _overview;
      }

      set
      {
        if (_overview == value)
        {
          return;
        }

        _overview = value;
        NotifyOfPropertyChange(nameof(Overview));
      }
    }


    /// <summary>
    /// Stored under "CPM". The property name carries a "Do" prefix that the token
    /// "UiLabel_CreateProductMasters" lacks, so searching by either name alone may miss the other.
    /// </summary>
    [JsonProperty("CPM")]
    [DatabaseField]
    [FieldToken("UiLabel_CreateProductMasters")]
    public bool DoCreateProductMasters
    {
      get
      {
        return _doCreateProductMasters;
      }

      set
      {
        if (_doCreateProductMasters == value)
        {
          return;
        }

        _doCreateProductMasters = value;
        NotifyOfPropertyChange(nameof(DoCreateProductMasters));
      }
    }


    /// <summary>
    /// The only non-boolean, non-string setting in this block. It is serialized as a whole
    /// collection under "RLSet", and it may be null when the blob has no such entry.
    /// </summary>
    [JsonProperty("RLSet")]
    [DatabaseField]
    [RefMapId(58)]
    public RecipeLabelSettingsValueCollection RecipeLabelSettings
    {
      get
      {
        return _recipeLabelSettings;
      }

      set
      {
        // The static object.Equals treats two nulls as equal and a null against a non-null as
        // different, without throwing. Otherwise it defers to the collection's own Equals, so
        // whether a new collection with the same contents raises a notification depends on that
        // override.
        if (Equals(_recipeLabelSettings, value))
        {
          return;
        }

        _recipeLabelSettings = value;
        NotifyOfPropertyChange(nameof(RecipeLabelSettings));
      }
    }


    /// <summary>
    /// Index 0 maps to the main name, and indexes 1 to 4 map to the options numbered one higher.
    /// For example, 2 returns SelectViaOption3Name and 4 returns SelectViaOption5Name. Callers
    /// counting options from one must subtract one first.
    /// </summary>
    public string GetSelectViaOptionName(int optionNumber)
    {
      switch (optionNumber)
      {
        case 0:
          return SelectViaOptionMainName;
        case 1:
          return SelectViaOption2Name;
        case 2:
          return SelectViaOption3Name;
        case 3:
          return SelectViaOption4Name;
        case 4:
          return SelectViaOption5Name;
        default:
          // Any index below 0 or above 4, such as -1 or 5, throws. The exception carries the
          // parameter name "optionNumber" rather than returning null or an empty name.
          throw new ArgumentOutOfRangeException(nameof(optionNumber));
      }
    }

    /// <summary>
    /// Holds the delimiter as a string rather than a single character, so an empty string, a null
    /// or a multi-character value can all be stored. Nothing in this setter restricts what is
    /// assigned.
    /// </summary>
    [JsonProperty("Delim")]
    [DatabaseField]
    [FieldToken("Field_Delimiter")]
    [EnumNameField("ImportExportDelimiter")]
    public string ImportExportDelimiter
    {
      get
      {
        return _importExportDelimiter;
      }

      set
      {
        // Ordinal comparison matches exact character codes, so values differing only in case or
        // culture count as a change. The static string.Equals also handles null on either side,
        // treating null and "" as different, so switching between them raises a notification.
        if (string.Equals(_importExportDelimiter, value, StringComparison.Ordinal))
        {
          return;
        }

        _importExportDelimiter = value;
        NotifyOfPropertyChange(nameof(ImportExportDelimiter));
      }
    }


    /// <summary>
    /// The decimal sign and the thousand separator are stored separately. Nothing here stops them
    /// being set to the same string, so any check that they differ has to be done by whoever reads
    /// them.
    /// </summary>
    [JsonProperty("DecSign")]
    [DatabaseField]
    [FieldToken("Field_DecimalSign")]
    [EnumNameField("ImportExportDecimalSign")]
    public string ImportExportDecimalSign
    {
      get
      {
        return _importExportDecimalSign;
      }

      set
      {
        if (string.Equals(_importExportDecimalSign, value, StringComparison.Ordinal))
        {
          return;
        }

        _importExportDecimalSign = value;
        NotifyOfPropertyChange(nameof(ImportExportDecimalSign));
      }
    }


    [JsonProperty("Sep")]
    [DatabaseField]
    [FieldToken("Field_ThousandSeparator")]
    [EnumNameField("ImportExportThousandSeparator")]
    public string ImportExportThousandSeparator
    {
      get
      {
        return _importExportThousandSeparator;
      }

      set
      {
        if (string.Equals(_importExportThousandSeparator, value, StringComparison.Ordinal))
        {
          return;
        }

        _importExportThousandSeparator = value;
        NotifyOfPropertyChange(nameof(ImportExportThousandSeparator));
      }
    }

    /// <summary>
    /// Serialized as "CSR" with no FieldToken. Its setter raises only its own name, unlike
    /// CopySubRecipesToNewVersion further down.
    /// </summary>
    [JsonProperty("CSR")]
    [DatabaseField]
    public bool ChangeSubRecipes
    {
      get
      {
        return _changeSubRecipes;
      }

      set
      {
        if (_changeSubRecipes == value)
        {
          return;
        }

        _changeSubRecipes = value;
        NotifyOfPropertyChange(nameof(ChangeSubRecipes));
      }
    }

    /// <summary>
    /// The recipe-level copy switch is independent of CopySubRecipesToNewVersion. Changing it does
    /// not notify IsUpdateExistingSubRecipesEnabled, because that computed value reads only the
    /// sub-recipe switch.
    /// </summary>
    [JsonProperty("CRTNV")]
    [DatabaseField]
    public bool CopyRecipesToNewVersion
    {
      get
      {
        return _copyRecipesToNewVersion;
      }

      set
      {
        if (_copyRecipesToNewVersion == value)
        {
          return;
        }

        _copyRecipesToNewVersion = value;
        NotifyOfPropertyChange(nameof(CopyRecipesToNewVersion));
      }
    }


    [JsonProperty("CSRTNV")]
    [DatabaseField]
    public bool CopySubRecipesToNewVersion
    {
      get
      {
        return _copySubRecipesToNewVersion;
      }

      set
      {
        if (_copySubRecipesToNewVersion == value)
        {
          return;
        }

        _copySubRecipesToNewVersion = value;
        // The field is already updated when the derived name is raised, so listeners reading
        // IsUpdateExistingSubRecipesEnabled see the new inverse. For example, setting this to true
        // makes that property read false. Dropping this line would leave bindings to the derived
        // property stale, since it has no setter of its own to raise the change.
        NotifyOfPropertyChange(nameof(IsUpdateExistingSubRecipesEnabled));
        NotifyOfPropertyChange(nameof(CopySubRecipesToNewVersion));
      }
    }


    /// <summary>
    /// Computed on every read and never stored. JsonIgnore keeps it out of the serialized blob, and
    /// it carries no DatabaseField attribute, so it always follows CopySubRecipesToNewVersion after
    /// a load.
    /// </summary>
    [JsonIgnore]
    public bool IsUpdateExistingSubRecipesEnabled
    {
      get
      {
        // Pure inverse: false to true and true to false, with no other input, so it cannot
        // disagree with the sub-recipe copy switch.
        return !CopySubRecipesToNewVersion;
      }
    }


    /// <summary>
    /// This is the name returned by GetSelectViaOptionName for index 0. It uses the same ordinal,
    /// null-aware comparison as the other string settings, so a null to empty-string change still
    /// raises a notification.
    /// </summary>
    [JsonProperty("SVMN")]
    [DatabaseField]
    public string SelectViaOptionMainName
    {
      get
      {
        return _selectViaOptionMainName;
      }

      set
      {
        if (string.Equals(_selectViaOptionMainName, value, StringComparison.Ordinal))
        {
          return;
        }

        _selectViaOptionMainName = value;
        NotifyOfPropertyChange(nameof(SelectViaOptionMainName));
      }
    }
  }
}

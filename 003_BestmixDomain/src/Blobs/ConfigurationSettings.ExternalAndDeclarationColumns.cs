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
    /// Every flag property follows one pattern: the JsonProperty name is the short serialized key,
    /// DatabaseField marks it for storage, and FieldToken names its label. The setter returns early
    /// when the value is unchanged, so a notification is raised only on a real change, which avoids
    /// redundant refreshes when a bound control writes back the same value. Renaming a JSON key
    /// would stop existing stored settings from loading into this property.
    /// </summary>
    [JsonProperty("RePa")]
    [DatabaseField]
    [FieldToken("UiLabel_ResultParameters")]
    public bool ResultParameters
    {
      get
      {
        return rxy;
      }

      set
      {
        // Early return keeps notifications to actual changes; assigning the same value twice
        // raises nothing.
        if (rxy == value)
        {
          return;
        }

        rxy = value;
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
        return rxz;
      }

      set
      {
        if (rxz == value)
        {
          return;
        }

        rxz = value;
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
        return rya;
      }

      set
      {
        if (rya == value)
        {
          return;
        }

        rya = value;
        NotifyOfPropertyChange(nameof(ResultParameterTarget));
      }
    }


    [JsonProperty("RePaMin")]
    [DatabaseField]
    [FieldToken("Field_Minimum")]
    public bool ResultParameterMinimum
    {
      get
      {
        return ryb;
      }

      set
      {
        if (ryb == value)
        {
          return;
        }

        ryb = value;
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
        return ryc;
      }

      set
      {
        if (ryc == value)
        {
          return;
        }

        ryc = value;
        NotifyOfPropertyChange(nameof(ResultParameterMaximum));
      }
    }


    [JsonProperty("Pri")]
    [DatabaseField]
    [FieldToken("Field_Price")]
    public bool Price
    {
      get
      {
        return ryd;
      }

      set
      {
        if (ryd == value)
        {
          return;
        }

        ryd = value;
        NotifyOfPropertyChange(nameof(Price));
      }
    }


    [JsonProperty("ExSu")]
    [DatabaseField]
    [FieldToken("Field_ExternalSum")]
    public bool ExternalSum
    {
      get
      {
        return rye;
      }

      set
      {
        if (rye == value)
        {
          return;
        }

        rye = value;
        NotifyOfPropertyChange(nameof(ExternalSum));
      }
    }


    [JsonProperty("ExSuIW")]
    [DatabaseField]
    [FieldToken("Field_IngoingWeight_Unit")]
    public bool ExternalSumIngoingWeight
    {
      get
      {
        return ryf;
      }

      set
      {
        if (ryf == value)
        {
          return;
        }

        ryf = value;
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
        return ryg;
      }

      set
      {
        if (ryg == value)
        {
          return;
        }

        ryg = value;
        NotifyOfPropertyChange(nameof(ExternalSumConstraintType));
      }
    }


    /// <summary>
    /// This flag has no FieldToken, unlike its neighbours in the external-sum group.
    /// </summary>
    [JsonProperty("ExSuVType")]
    [DatabaseField]
    public bool ExternalSumValueType
    {
      get
      {
        return ryh;
      }

      set
      {
        if (ryh == value)
        {
          return;
        }

        ryh = value;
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
        return ryi;
      }

      set
      {
        if (ryi == value)
        {
          return;
        }

        ryi = value;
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
        return ryj;
      }

      set
      {
        if (ryj == value)
        {
          return;
        }

        ryj = value;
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
        return ryk;
      }

      set
      {
        if (ryk == value)
        {
          return;
        }

        ryk = value;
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
        return ryl;
      }

      set
      {
        if (ryl == value)
        {
          return;
        }

        ryl = value;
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
        return rym;
      }

      set
      {
        if (rym == value)
        {
          return;
        }

        rym = value;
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
        return ryn;
      }

      set
      {
        if (ryn == value)
        {
          return;
        }

        ryn = value;
        NotifyOfPropertyChange(nameof(ExternalSumSwingMaximum));
      }
    }


    [JsonProperty("ExSuMinMax")]
    [DatabaseField]
    [FieldToken("Field_MinimumMaximum")]
    public bool ExternalSumMinMax
    {
      get
      {
        return ryo;
      }

      set
      {
        if (ryo == value)
        {
          return;
        }

        ryo = value;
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
        return ryp;
      }

      set
      {
        if (ryp == value)
        {
          return;
        }

        ryp = value;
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
        return ryq;
      }

      set
      {
        if (ryq == value)
        {
          return;
        }

        ryq = value;
        NotifyOfPropertyChange(nameof(ExternalSumSwingMinMax));
      }
    }


    [JsonProperty("ExRa")]
    [DatabaseField]
    [FieldToken("Field_ExternalRatio")]
    public bool ExternalRatio
    {
      get
      {
        return ryr;
      }

      set
      {
        if (ryr == value)
        {
          return;
        }

        ryr = value;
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
        return rys;
      }

      set
      {
        if (rys == value)
        {
          return;
        }

        rys = value;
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
        return ryt;
      }

      set
      {
        if (ryt == value)
        {
          return;
        }

        ryt = value;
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
        return ryu;
      }

      set
      {
        if (ryu == value)
        {
          return;
        }

        ryu = value;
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
        return ryv;
      }

      set
      {
        if (ryv == value)
        {
          return;
        }

        ryv = value;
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
        return ryw;
      }

      set
      {
        if (ryw == value)
        {
          return;
        }

        ryw = value;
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
        return ryx;
      }

      set
      {
        if (ryx == value)
        {
          return;
        }

        ryx = value;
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
        return ryy;
      }

      set
      {
        if (ryy == value)
        {
          return;
        }

        ryy = value;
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
        return ryz;
      }

      set
      {
        if (ryz == value)
        {
          return;
        }

        ryz = value;
        NotifyOfPropertyChange(nameof(ExternalRatioLowerUpper));
      }
    }


    [JsonProperty("ExCo")]
    [DatabaseField]
    [FieldToken("Field_ExternalCombination")]
    public bool ExternalCombination
    {
      get
      {
        return rza;
      }

      set
      {
        if (rza == value)
        {
          return;
        }

        rza = value;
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
        return rzb;
      }

      set
      {
        if (rzb == value)
        {
          return;
        }

        rzb = value;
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
        return rzc;
      }

      set
      {
        if (rzc == value)
        {
          return;
        }

        rzc = value;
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
        return rzd;
      }

      set
      {
        if (rzd == value)
        {
          return;
        }

        rzd = value;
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
        return rze;
      }

      set
      {
        if (rze == value)
        {
          return;
        }

        rze = value;
        NotifyOfPropertyChange(nameof(ExternalCombinationMinMax));
      }
    }


    [JsonProperty("Decl")]
    [DatabaseField]
    [FieldToken("Navigation_Declaration")]
    public bool Declaration
    {
      get
      {
        return rzf;
      }

      set
      {
        if (rzf == value)
        {
          return;
        }

        rzf = value;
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
        return rzg;
      }

      set
      {
        if (rzg == value)
        {
          return;
        }

        rzg = value;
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
        return rzh;
      }

      set
      {
        if (rzh == value)
        {
          return;
        }

        rzh = value;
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
        return rzi;
      }

      set
      {
        if (rzi == value)
        {
          return;
        }

        rzi = value;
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
        return rzj;
      }

      set
      {
        if (rzj == value)
        {
          return;
        }

        rzj = value;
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
        return rzk;
      }

      set
      {
        if (rzk == value)
        {
          return;
        }

        rzk = value;
        NotifyOfPropertyChange(nameof(DeclarationPriority));
      }
    }


    [JsonProperty("Overview")]
    [DatabaseField]
    [FieldToken("Navigation_Overview")]
    public bool Overview
    {
      get
      {
        return rzl;
      }

      set
      {
        if (rzl == value)
        {
          return;
        }

        rzl = value;
        NotifyOfPropertyChange(nameof(Overview));
      }
    }


    [JsonProperty("CPM")]
    [DatabaseField]
    [FieldToken("UiLabel_CreateProductMasters")]
    public bool DoCreateProductMasters
    {
      get
      {
        return rzm;
      }

      set
      {
        if (rzm == value)
        {
          return;
        }

        rzm = value;
        NotifyOfPropertyChange(nameof(DoCreateProductMasters));
      }
    }


    /// <summary>
    /// Unlike the flag properties this one carries RefMapId instead of FieldToken; the value is
    /// held by reference, so changes made inside the collection do not pass through this setter and
    /// raise no notification from it.
    /// </summary>
    [JsonProperty("RLSet")]
    [DatabaseField]
    [RefMapId(58)]
    public RecipeLabelSettingsValueCollection RecipeLabelSettings
    {
      get
      {
        return rzn;
      }

      set
      {
        // Equals here is the static object.Equals, so two nulls count as equal and raise no
        // notification, and a collection type that overrides Equals may make a different instance
        // with equal content skip the change. Otherwise the reference is replaced as given.
        if (Equals(rzn, value))
        {
          return;
        }

        rzn = value;
        NotifyOfPropertyChange(nameof(RecipeLabelSettings));
      }
    }


    /// <summary>
    /// Maps a zero-based option number to the stored name of that selection option: 0 gives
    /// SelectViaOptionMainName and 1 to 4 give SelectViaOption2Name to SelectViaOption5Name. Any
    /// other number, negative included, throws ArgumentOutOfRangeException. The returned name may
    /// be null if it was never set.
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
          // The valid range is 0 to 4 inclusive; adding an option needs a new case here as well as
          // a new name property.
          throw new ArgumentOutOfRangeException(nameof(optionNumber));
      }
    }

    /// <summary>
    /// IImportExportOptions is implemented by this class, and the delimiter, decimal sign and
    /// thousand separator are stored as strings named after enum members per EnumNameField, not as
    /// the enum values themselves.
    /// </summary>
    [JsonProperty("Delim")]
    [DatabaseField]
    [FieldToken("Field_Delimiter")]
    [EnumNameField("ImportExportDelimiter")]
    public string ImportExportDelimiter
    {
      get
      {
        return rzo;
      }

      set
      {
        // Ordinal comparison means values differing only in case or culture are treated as a
        // change; setting null when already null raises nothing, while null and the empty string
        // count as different.
        if (string.Equals(rzo, value, StringComparison.Ordinal))
        {
          return;
        }

        rzo = value;
        NotifyOfPropertyChange(nameof(ImportExportDelimiter));
      }
    }


    [JsonProperty("DecSign")]
    [DatabaseField]
    [FieldToken("Field_DecimalSign")]
    [EnumNameField("ImportExportDecimalSign")]
    public string ImportExportDecimalSign
    {
      get
      {
        return rzp;
      }

      set
      {
        // Same ordinal, null-tolerant check as the delimiter; only a real change in the text
        // raises a notification.
        if (string.Equals(rzp, value, StringComparison.Ordinal))
        {
          return;
        }

        rzp = value;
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
        return rzq;
      }

      set
      {
        // Same ordinal check as the decimal sign. Nothing here stops the thousand separator from
        // matching the decimal sign or the delimiter.
        if (string.Equals(rzq, value, StringComparison.Ordinal))
        {
          return;
        }

        rzq = value;
        NotifyOfPropertyChange(nameof(ImportExportThousandSeparator));
      }
    }

    /// <summary>
    /// This flag and the two copy flags that follow have no FieldToken; they are stored and
    /// serialized but carry no label key here.
    /// </summary>
    [JsonProperty("CSR")]
    [DatabaseField]
    public bool ChangeSubRecipes
    {
      get
      {
        return rzr;
      }

      set
      {
        if (rzr == value)
        {
          return;
        }

        rzr = value;
        NotifyOfPropertyChange(nameof(ChangeSubRecipes));
      }
    }

    /// <summary>
    /// Independent of CopySubRecipesToNewVersion; changing it does not affect
    /// IsUpdateExistingSubRecipesEnabled.
    /// </summary>
    [JsonProperty("CRTNV")]
    [DatabaseField]
    public bool CopyRecipesToNewVersion
    {
      get
      {
        return rzs;
      }

      set
      {
        if (rzs == value)
        {
          return;
        }

        rzs = value;
        NotifyOfPropertyChange(nameof(CopyRecipesToNewVersion));
      }
    }


    /// <summary>
    /// Changing this flag also changes IsUpdateExistingSubRecipesEnabled, which is why the setter
    /// raises two notifications.
    /// </summary>
    [JsonProperty("CSRTNV")]
    [DatabaseField]
    public bool CopySubRecipesToNewVersion
    {
      get
      {
        return rzt;
      }

      set
      {
        if (rzt == value)
        {
          return;
        }

        rzt = value;
        // Both notifications are raised because IsUpdateExistingSubRecipesEnabled is derived from
        // this flag and has no setter of its own to raise its change; without the first call,
        // bindings to it would keep the stale value. The dependent property is notified before
        // this one.
        NotifyOfPropertyChange(nameof(IsUpdateExistingSubRecipesEnabled));
        NotifyOfPropertyChange(nameof(CopySubRecipesToNewVersion));
      }
    }


    /// <summary>
    /// Computed only, so it is excluded from JSON and carries no DatabaseField attribute; it is
    /// never stored. It is always the inverse of CopySubRecipesToNewVersion: true when sub-recipes
    /// are not copied to a new version, false when they are.
    /// </summary>
    [JsonIgnore]
    public bool IsUpdateExistingSubRecipesEnabled
    {
      get
      {
        return !CopySubRecipesToNewVersion;
      }
    }


    [JsonProperty("SVMN")]
    [DatabaseField]
    public string SelectViaOptionMainName
    {
      get
      {
        return rzu;
      }

      set
      {
        // Ordinal and null-tolerant like the import/export strings; this is the name returned for
        // option number 0 by GetSelectViaOptionName.
        if (string.Equals(rzu, value, StringComparison.Ordinal))
        {
          return;
        }

        rzu = value;
        NotifyOfPropertyChange(nameof(SelectViaOptionMainName));
      }
    }
  }
}

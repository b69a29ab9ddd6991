/*
 * Represents one row of a formula project's materials detail grid. The row holds a formula
 * identified by type name and Id, its material constraint and composition value, flags that narrow
 * which constraint types may be chosen, and error text and row colors. Settable properties return
 * early on an unchanged value. Otherwise they raise change notifications for themselves and for
 * the computed properties derived from them, so bound views refresh together. The formula, its
 * image, constraint type, translation and filter token are rebuilt on each read and are not
 * serialized.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Multiblend;
using Bestmix.Domain.Trackers.Multiblend;
using Newtonsoft.Json;
using FormulaProjectTranslatedEnumHelper = Bestmix.Domain.Helpers.FormulaProjectTranslatedEnumHelper;

namespace Bestmix.Domain.Dtos.Projects;


public class FormulaProjectMaterialsDetailRow : OverwritableObjectWithListObjects, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor, IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>
{
    #region Fields
    private bool _hasReferenceExternalConstraint;
    private int _id;
    private string _formulaTypeName;
    private bool _hasAbsoluteComposition;
    private bool _hasValidReferenceNutrientAndValue;
    private bool _hasEvaporation;
    private MaterialConstraint _materialConstraint;
    private CompositionValue _compositionValue;
    private int? _numberOfDecimalsReferenceNutrient;
    private string _translatedEnumKey;
    private string _error;
    private NorrorelColor _rowColor;
    private NorrorelColor _alternateRowColor;
    private bool _isTopLevel;
    private bool _isConcentrate;
    #endregion Fields

    #region Constructors
    public FormulaProjectMaterialsDetailRow()
    {
    }

    /// <summary>
    /// Takes both domain key parts, the type name and the Id, from the typed Id.
    /// </summary>
    public FormulaProjectMaterialsDetailRow(NorrorelTypedId formulaTypedId, bool hasReferenceExternalConstraint)
    {
        FormulaTypeName = formulaTypedId.DomainTypeName;
        Id = formulaTypedId.Id;
        HasReferenceExternalConstraint = hasReferenceExternalConstraint;
    }
    #endregion Constructors
    #region Properties

    public bool HasReferenceExternalConstraint
    {
        get => _hasReferenceExternalConstraint;
        set
        {
            if (_hasReferenceExternalConstraint == value) return;

            _hasReferenceExternalConstraint = value;
            // The filter token is built from this flag, so its notification is raised along with
            // the flag's own.
            NotifyOfPropertyChange(()=>PossibleConstraintTypesFilterValue);

            NotifyOfPropertyChange(() => HasReferenceExternalConstraint);
        }
    }

    /// <summary>
    /// Id and FormulaTypeName together form the row's domain key. FormulaTypedId, Formula and Image
    /// are all computed from Id, so each change to Id notifies them.
    /// </summary>
    [DomainKeyField(1)]
    [ProtectedField]

    public int Id
    {
        get => _id;

        set
        {
            if (_id == value) return;

            _id = value;
            NotifyOfPropertyChange(() => FormulaTypedId);
            NotifyOfPropertyChange(() => Formula);
            NotifyOfPropertyChange(() => Image);
            NotifyOfPropertyChange(() => Id);
        }
    }

    [RequiredField]
    [DomainKeyField(2)]
    [ProtectedField]
    [EnumNameField("FormulaType")]
    public string FormulaTypeName
    {
        get => _formulaTypeName;

        set
        {
            // The comparison ignores case, so a value that differs only in casing is neither
            // stored nor announced.
            if (string.Equals(_formulaTypeName, value, StringComparison.OrdinalIgnoreCase)) return;

            _formulaTypeName = value;
            NotifyOfPropertyChange(()=>FormulaType);
            NotifyOfPropertyChange(()=>Formula);
            NotifyOfPropertyChange(()=>Image);
            NotifyOfPropertyChange(()=>FormulaTypedId);
            NotifyOfPropertyChange(() => FormulaTypeName);
        }
    }

    [JsonIgnore]
    public NorrorelDomainType FormulaType => NorrorelDomainType.GetByName(FormulaTypeName);
    [JsonIgnore]
    public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(FormulaTypeName, Id);

    [JsonIgnore]
    public IListFormula Formula => GetListObject(FormulaType.ListObjectType, Id) as IListFormula;

    [JsonIgnore]
    public NorrorelImage Image
    {
        get
        {
            // For recipes the status images take precedence in order: blocked, then fixed, then
            // manual. A recipe with none of these, and any other formula, shows the formula's own
            // image.
            if (Formula is ListRecipe listRecipe)
            {
                if (listRecipe.BlockedRecipe) return BestmixImage.BlockedRecipe;
                if (listRecipe.IsFixed) return BestmixImage.FixedRecipe;
                if (listRecipe.IsManual) return BestmixImage.RecipeManual;
            }

            return Formula.Image;
        }
    }

    public bool HasAbsoluteComposition
    {
        get => _hasAbsoluteComposition;

        set
        {
            if (_hasAbsoluteComposition == value) return;

            _hasAbsoluteComposition = value;
            NotifyOfPropertyChange(() => PossibleConstraintTypesFilterValue);

            NotifyOfPropertyChange(() => HasAbsoluteComposition);
        }
    }

    public bool HasValidReferenceNutrientAndValue
    {
        get => _hasValidReferenceNutrientAndValue;

        set
        {
            if (_hasValidReferenceNutrientAndValue == value) return;

            _hasValidReferenceNutrientAndValue = value;
            NotifyOfPropertyChange(() => PossibleConstraintTypesFilterValue);

            NotifyOfPropertyChange(() => HasValidReferenceNutrientAndValue);
        }
    }

    public bool HasEvaporation
    {
        get => _hasEvaporation;

        set
        {
            if (_hasEvaporation == value) return;

            _hasEvaporation = value;
            NotifyOfPropertyChange(() => PossibleConstraintTypesFilterValue);

            NotifyOfPropertyChange(() => HasEvaporation);
        }
    }

    public MaterialConstraint MaterialConstraint
    {
        get => _materialConstraint;
        set
        {
            if (Equals(_materialConstraint, value)) return;

            // ConstraintType, its translation and the filter token all read from the material
            // constraint, so each of them is notified.
            _materialConstraint = value;
            NotifyOfPropertyChange(()=>ConstraintType);
            NotifyOfPropertyChange(()=>TranslatedConstraintType);
            NotifyOfPropertyChange(()=>PossibleConstraintTypesFilterValue);
            NotifyOfPropertyChange(()=>MaterialConstraint);
        }
    }

    public CompositionValue CompositionValue 
    {
        get => _compositionValue; 
        set
        {
            if (Equals(_compositionValue, value)) return;
            _compositionValue = value;
            NotifyOfPropertyChange(()=>ConstraintType);
            NotifyOfPropertyChange(()=>TranslatedConstraintType);
            NotifyOfPropertyChange(()=>CompositionValue);
        }
    }

    public int? NumberOfDecimalsReferenceNutrient 
    {
        get => _numberOfDecimalsReferenceNutrient;
        set
        {
            if (Equals(_numberOfDecimalsReferenceNutrient, value)) return;
            _numberOfDecimalsReferenceNutrient = value;
            NotifyOfPropertyChange(()=>NumberOfDecimalsReferenceNutrient);
        }
    }
    [JsonIgnore]
    public BestmixFormulaMaterialConstraintType ConstraintType 
    {
        get
        {
            // Reading the type also writes its name into the composition value, which keeps the
            // two in step. The name becomes null when there is no material constraint or it has no
            // type.
            if (CompositionValue != null)
            {
                CompositionValue.ConstraintTypeName = MaterialConstraint?.ConstraintType?.Name;
            }

            return MaterialConstraint?.ConstraintType;
        }
        set {
            // Compares against the current read value. When MaterialConstraint is null the new
            // type has nowhere to be stored, and the getter keeps returning null.
            if(Equals(ConstraintType, value)) return;

            if(MaterialConstraint != null)
            {
                MaterialConstraint.ConstraintType = value;
            }

            var tempval = ConstraintType;

            NotifyOfPropertyChange(()=>TranslatedConstraintType);

            NotifyOfPropertyChange(()=>ConstraintType);
        }
    }

    [JsonIgnore]
    public BestmixFormulaMaterialConstraintType TranslatedConstraintType
    {
        // The translated value depends on both TranslatedEnumKey and the constraint type name.
        // Changes to either one therefore notify this property.
        get => FormulaProjectTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, ConstraintType?.Name);
        set
        {
            if (Equals(TranslatedConstraintType, value)) return;

            // Routes through ConstraintType, so the value is stored on the material constraint and
            // needs one to exist.
            ConstraintType = value;

            NotifyOfPropertyChange(() => TranslatedConstraintType);
        }
    }

    public string TranslatedEnumKey
    {
        get => _translatedEnumKey;

        set
        {
            // A key that differs only in casing counts as unchanged.
            if (string.Equals(_translatedEnumKey, value, StringComparison.OrdinalIgnoreCase)) return;

            _translatedEnumKey = value;

            NotifyOfPropertyChange(()=>TranslatedConstraintType);

            NotifyOfPropertyChange(() => TranslatedEnumKey);
        }
    }
    #endregion Properties
    /// <summary>
    /// Builds the token from a leading true, the row flags and the constraint's enzyme and
    /// concentrate flags. Enzyme and concentrate count as false when there is no material
    /// constraint. It reads the concentrate flag from the material constraint, not from this row's
    /// IsConcentrate.
    /// </summary>
    [JsonIgnore]
    public string PossibleConstraintTypesFilterValue => FormulaMaterialConstraintHelper.GenerateToken(true, HasAbsoluteComposition, HasValidReferenceNutrientAndValue, HasValidReferenceNutrientAndValue, MaterialConstraint?.IsEnzyme ?? false, MaterialConstraint?.IsConcentrate ?? false, HasEvaporation, HasEvaporation, HasReferenceExternalConstraint);
    public override string ToString()
    {
        // With no formula both parts are null and concatenate as empty, giving " - ".
        return Formula?.Code + " - " + Formula?.DescriptionOrNoDescription;
    }

    [JsonIgnore]
    public string Error
    {
        get => _error;
        set
        {
            if (string.Equals(_error, value, StringComparison.OrdinalIgnoreCase)) return;

            _error = value;
            NotifyOfPropertyChange(() => Error);
        }
    }
    [JsonIgnore]
    public string this[string columnName] => null;

    public void SetEntityError(NorrorelTranslateToken message)
    {
        // Goes through the Error setter, so a message equal to the current one, ignoring case,
        // raises no notification.
        Error = message.TokenTranslatedValue;
    }

    #region IHasCustomRowColor implementation
    [JsonIgnore]

    public NorrorelColor RowColor
    {
        get => _rowColor;
        set
        {
            if (Equals(_rowColor, value)) return;

            _rowColor = value;
            NotifyOfPropertyChange(() => RowColor);
        }
    }
    [JsonIgnore]

    public NorrorelColor AlternateRowColor
    {
        get => _alternateRowColor;
        set
        {
            if (Equals(_alternateRowColor, value)) return;

            _alternateRowColor = value;
            NotifyOfPropertyChange(() => AlternateRowColor);
        }
    }
    #endregion IHasCustomRowColor implementation

    public bool IsTopLevel
    {
        get => _isTopLevel;
        set
        {
            if (_isTopLevel == value) return;

            _isTopLevel = value;
            NotifyOfPropertyChange(() => IsTopLevel);
        }
    }

    public bool IsConcentrate
    {
        get => _isConcentrate;

        set
        {
            if (_isConcentrate == value) return;

            _isConcentrate = value;
            NotifyOfPropertyChange(() => IsConcentrate);
        }
    }
}

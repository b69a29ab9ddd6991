/*
 * Holds one editable row linking an external constraint to a recipe. Each setter returns early on
 * an unchanged value, stores the value, then raises notifications for itself and for every
 * computed member built from it. DomainKey, ExternalConstraint, TypeIsReadOnly,
 * TranslatedConstraintType and ChangeConstraintResult are recomputed on each read.
 * TranslatedConstraintType reads from and writes to the nested ExternalMaterialConstraint rather
 * than a field of this row. Errors are row-level: the column indexer always yields null.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.BatchProcessing;

public class BatchProcessingChangeExternalConstraintsRow : BatchProcessingRowBase, INorrorelErrorInfo
{
    public bool IsRowChanged
    {
        get => _isChanged;
        set
        {
            if (IsRowChanged == value)
                return;
            _isChanged = value;
            NotifyOfPropertyChange(nameof(IsRowChanged));
        }
    }

    [JsonIgnore]
    public override bool HasChanges => _isChanged || _originalSnapshot != null && _originalSnapshot != this.ToJson();

    [JsonIgnore]
    public override string Id => DomainKey;

    /// <summary>
    /// The key comes from ExternalConstraintId and RecipeId, so changing either of them changes
    /// DomainKey and Id.
    /// </summary>
    [JsonIgnore]
    public string DomainKey => OverwritableObject.CreateDomainKey(ExternalConstraintId, RecipeId);


    private int recipeId;

    public int RecipeId
    {
        get => recipeId;
        set
        {
            if (recipeId == value)
                return;
            recipeId = value;
        
            // DomainKey, Id, Recipe and TranslatedConstraintType are all derived from RecipeId;
            // the translated type lookup takes RecipeId as an argument.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Id));
            NotifyOfPropertyChange(nameof(Recipe));
            NotifyOfPropertyChange(nameof(TranslatedConstraintType));
            NotifyOfPropertyChange(nameof(RecipeId));
        }
    }

    [JsonIgnore]
    public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId, true);

    private bool hasAbsoluteComposition;

    public bool HasAbsoluteComposition
    {
        get => hasAbsoluteComposition;
        set
        {

            if (hasAbsoluteComposition == value)
                return;
            hasAbsoluteComposition = value;
            NotifyOfPropertyChange(nameof(HasAbsoluteComposition));
       
        }
    }
    
    private bool hasValidReferenceNutrientAndValue;

    public bool HasValidReferenceNutrientAndValue
    {
        get => hasValidReferenceNutrientAndValue;
        set
        {

            if (hasValidReferenceNutrientAndValue == value)
                return;
            hasValidReferenceNutrientAndValue = value;
            NotifyOfPropertyChange(nameof(HasValidReferenceNutrientAndValue));
      
        }
    }
    
    private bool formulateAsConcentrate;
    
    public bool FormulateAsConcentrate
    {
        get => formulateAsConcentrate;
        set
        {

            if (formulateAsConcentrate == value)
                return;
            formulateAsConcentrate = value;
            NotifyOfPropertyChange(nameof(FormulateAsConcentrate));
       
        }
    }
    
    private int externalConstraintId;

    public int ExternalConstraintId
    {
        get => externalConstraintId;
        set
        {
            if (externalConstraintId == value)
                return;
            externalConstraintId = value;
            // TypeIsReadOnly reads the resolved ExternalConstraint, so a new id can switch it.
            NotifyOfPropertyChange(nameof(DomainKey));
            NotifyOfPropertyChange(nameof(Id));
            NotifyOfPropertyChange(nameof(ExternalConstraint));
            NotifyOfPropertyChange(nameof(TypeIsReadOnly));
            NotifyOfPropertyChange(nameof(ExternalConstraintId));
        }
    }


    [JsonIgnore]
    public ListExternalConstraint ExternalConstraint => GetListObject<ListExternalConstraint>(ExternalConstraintId, true);

    private ExternalMaterialConstraint externalMaterialConstraint;

    public ExternalMaterialConstraint ExternalMaterialConstraint
    {
        get => externalMaterialConstraint;
        set
        {
            if (Equals(externalMaterialConstraint, value))
                return;
            externalMaterialConstraint = value;
            // The translated type is looked up from this object's ConstraintType, so replacing the
            // object changes it.
            NotifyOfPropertyChange(nameof(TranslatedConstraintType));
            NotifyOfPropertyChange(nameof(ExternalMaterialConstraint));
        }
    }

    [JsonIgnore]
    public bool TypeIsReadOnly => ExternalConstraint.ExtraConstraintType.Name == BestmixExternalMaterialConstraintType.Comb.Name;

    private string translatedEnumKey;
    [JsonIgnore]
    public BestmixFormulaExtraMaterialConstraintType TranslatedConstraintType
    {
        // The tracker is called on every read with the key, the constraint type's name and
        // RecipeId. When ConstraintType is null, a null name is passed.
        get => Helpers.FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedExternalMaterialConstraintTypeForBatchProcessing(TranslatedEnumKey, ExternalMaterialConstraint.ConstraintType?.Name, RecipeId);
        set
        {
            // The value is compared with the freshly looked-up current value, so assigning the
            // same type writes nothing.
            if (Equals(TranslatedConstraintType, value))
                return;
            // The value is stored on the nested constraint object. Only TranslatedConstraintType
            // is announced, because the ExternalMaterialConstraint setter is not involved.
            ExternalMaterialConstraint.ConstraintType = value;
            NotifyOfPropertyChange(nameof(TranslatedConstraintType));
        }
    }

    private List<BestmixFormulaExtraMaterialConstraintType> allowedTypes;

    [JsonIgnore]
    public List<BestmixFormulaExtraMaterialConstraintType> AllowedTypes
    {
        get => allowedTypes;
        set
        {
            if (Equals(allowedTypes, value))
                return;
            allowedTypes = value;
            NotifyOfPropertyChange(nameof(AllowedTypes));
        }
    }

    public string TranslatedEnumKey
    {
        get => translatedEnumKey;
        set
        {
            if (string.Equals(translatedEnumKey , value))
                return;
            translatedEnumKey = value;
            // The key is one input to the translated type lookup, so that value is announced too.
            NotifyOfPropertyChange(nameof(TranslatedConstraintType));
            NotifyOfPropertyChange(nameof(TranslatedEnumKey));
        }
    }

    private string error;

    [JsonIgnore]
    public string Error
    {
        get => error;
        set
        {
            if (string.Equals(error, value))
                return;
            error = value;
            NotifyOfPropertyChange(nameof(Error));
        }
    }
        
    [JsonIgnore]
    public string this[string columnName] => null;
        
    public void SetEntityError(NorrorelTranslateToken message)
    {
        // The token's translated value is cast to string and passes through the Error setter,
        // which raises a notification only when the text differs.
        Error = (string)message.TokenTranslatedValue;
    }


    private string changeConstraintResultName;
    
    public string ChangeConstraintResultName
    {
        get => changeConstraintResultName;
        set
        {
            if (string.Equals(changeConstraintResultName, value))
                return;
            changeConstraintResultName = value;
            // ChangeConstraintResult is resolved from this name, so it is announced along with it.
            NotifyOfPropertyChange(nameof(ChangeConstraintResult));
            NotifyOfPropertyChange(nameof(ChangeConstraintResultName));
        }
    }
    
    [JsonIgnore]
    public BestmixChangeCompositionResult ChangeConstraintResult => NorrorelEnum.GetByName<BestmixChangeCompositionResult>(ChangeConstraintResultName);
}

/*
 * Holds one ingredient row of a consolidated recipe declaration: its percentage, the name and
 * ingredient it is declared as, its declaration method, and two lists of declaration values, one
 * from the ingredient and one overwritten. Each setter ignores a value equal to the current one.
 * Otherwise it calls NotifyOfPropertyChange for the property and for any derived properties that
 * read it, so both change together. DeclarationValues picks the overwritten list when there is
 * one, and GetDeclarationValues narrows it to the row's declaration method before
 * DomainDeclarationHelper builds the display text. Several derived display members carry
 * JsonIgnore, so Newtonsoft.Json leaves them out of serialized output.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas;

public class RecipeDeclarationConsolidatedCompositionRow : OverwritableObjectWithListObjects, IHasDeclarationValues
{
    /// <summary>
    /// Starts at 0 rather than null, so a new row reports a percentage of 0 until one is set.
    /// </summary>
    private double? _ingredientPercentageValue = 0;

    private int _ingredientId;
    private string _ingredientDescription;
    private string _declareAsName;
    private int? _declarationIngredientId;
    private List<IngredientDeclarationValue> _ingredientDeclarationValues;
    private List<IngredientDeclarationValue> _overwrittenDeclarationValues;
    /// <summary>
    /// Starts as an empty set, so readers get an empty set rather than null until another set is
    /// assigned.
    /// </summary>
    private HashSet<string> _linkedRecipeDeclarationCompositionValueDomainKeys = [];
    private bool _mixedDeclarations;
    private int? _declarationMethodId;

    public RecipeDeclarationConsolidatedCompositionRow(int ingredientId)
    {
        IngredientId = ingredientId;
    }

    public int IngredientId
    {
        get => _ingredientId;
        set
        {
            if (_ingredientId == value)
            {
                return;
            }

            _ingredientId = value;
            // Ingredient and Status are looked up from IngredientId, so they are announced as
            // changed along with it.
            NotifyOfPropertyChange(nameof(Ingredient));
            NotifyOfPropertyChange(nameof(Status));
            NotifyOfPropertyChange(nameof(IngredientId));
        }
    }

    public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

    public string IngredientDescription
    {
        get => _ingredientDescription;
        set
        {
            // The comparison ignores case, so a value that differs only in letter case is dropped
            // and the stored text keeps its old casing.
            if (string.Equals(_ingredientDescription, value, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            _ingredientDescription = value;
            NotifyOfPropertyChange(nameof(IngredientDescription));
        }
    }

    public string MaterialTypeName => BestmixDomainType.Ingredient.Name;

    /// <summary>
    /// The null-conditional access yields null when no list ingredient is found for IngredientId or
    /// when that ingredient has no status.
    /// </summary>
    public string Status => Ingredient?.Status?.DescriptionOrNoDescription;

    public double? Percentage
    {
        get => _ingredientPercentageValue;
        set
        {
            if (Equals(_ingredientPercentageValue, value))
            {
                return;
            }

            _ingredientPercentageValue = value;
            NotifyOfPropertyChange(nameof(VisualPercentage));
            NotifyOfPropertyChange(nameof(Percentage));
        }
    }

    /// <summary>
    /// Scales the stored fraction to percent, e.g. 0.125 shows as 12.5; a null Percentage stays
    /// null.
    /// </summary>
    public double? VisualPercentage
    {
        get { return Percentage * 100; }
    }

    public string DeclareAsName
    {
        get => _declareAsName;

        set
        {
            if (string.Equals(_declareAsName, value, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            _declareAsName = value;

            NotifyOfPropertyChange(nameof(DeclarationIngredientOrCategoryDisplayValue));
            NotifyOfPropertyChange(nameof(DeclareAsName));
        }
    }

    public int? DeclarationIngredientId
    {
        get => _declarationIngredientId;
        set
        {
            if (Equals(_declarationIngredientId, value))
            {
                return;
            }

            _declarationIngredientId = value;
            NotifyOfPropertyChange(nameof(DeclarationIngredient));
            NotifyOfPropertyChange(nameof(DeclarationIngredientOrCategoryDisplayValue));
            NotifyOfPropertyChange(nameof(DeclarationIngredientId));
        }
    }

    public ListDeclarationIngredient DeclarationIngredient => GetListObject<ListDeclarationIngredient>(DeclarationIngredientId);

    public bool HasOverwrittenDeclaration => OverwrittenDeclarationValues.IsNotNullOrEmpty();

    [JsonIgnore]
    public NorrorelImage DeclarationIngredientOrCategoryImage => HasOverwrittenDeclaration ? BestmixImage.Edited : NorrorelImage.Edit;

    [JsonIgnore]
    public string DeclarationIngredientOrCategoryDisplayValue
    {
        get
        {
            // A row that merges differing declarations shows only the mixed label, and the helper
            // is not called in that case.
            if (MixedDeclarations)
            {
                return BestmixToken.UILabel_Mixed.TokenTranslatedValue;
            }

            // GetDeclarationValues is passed as a delegate, so the helper gets the method-filtered
            // values only if it invokes it.
            return DomainDeclarationHelper.GetDeclarationIngredientOrCategoryDisplayValue(
                DeclareAsName,
                DeclarationIngredientId,
                DeclarationIngredient,
                MaterialTypeName,
                GetDeclarationValues);
        }
    }

    public List<IngredientDeclarationValue> IngredientDeclarationValues
    {
        get => _ingredientDeclarationValues;
        set
        {
            // List<T> does not override Equals, so this is a reference check. Assigning a new list
            // with the same items still notifies, while changing items inside the current list
            // notifies nothing.
            if (Equals(_ingredientDeclarationValues, value))
            {
                return;
            }

            _ingredientDeclarationValues = value;

            NotifyOfPropertyChange(nameof(DeclarationValues));
            NotifyOfPropertyChange(nameof(DeclarationIngredientOrCategoryDisplayValue));
            NotifyOfPropertyChange(nameof(IngredientDeclarationValues));
        }
    }

    public List<IngredientDeclarationValue> OverwrittenDeclarationValues
    {
        get => _overwrittenDeclarationValues;
        set
        {
            if (Equals(_overwrittenDeclarationValues, value))
            {
                return;
            }

            _overwrittenDeclarationValues = value;

            // This list decides what DeclarationValues returns and whether
            // HasOverwrittenDeclaration holds, so the image, method description and display value
            // are announced too.
            NotifyOfPropertyChange(nameof(HasOverwrittenDeclaration));
            NotifyOfPropertyChange(nameof(DeclarationIngredientOrCategoryImage));
            NotifyOfPropertyChange(nameof(DeclarationMethodDescription));
            NotifyOfPropertyChange(nameof(DeclarationValues));
            NotifyOfPropertyChange(nameof(DeclarationIngredientOrCategoryDisplayValue));
            NotifyOfPropertyChange(nameof(OverwrittenDeclarationValues));
        }
    }

    /// <summary>
    /// Falls back to IngredientDeclarationValues only when the overwritten list is null; an empty
    /// overwritten list is still chosen and hides the ingredient values.
    /// </summary>
    [JsonIgnore]
    public List<IngredientDeclarationValue> DeclarationValues => OverwrittenDeclarationValues ?? IngredientDeclarationValues;

    public HashSet<string> LinkedRecipeDeclarationCompositionValueDomainKeys
    {
        get => _linkedRecipeDeclarationCompositionValueDomainKeys;
        set
        {
            if (Equals(_linkedRecipeDeclarationCompositionValueDomainKeys, value))
            {
                return;
            }

            _linkedRecipeDeclarationCompositionValueDomainKeys = value;
            NotifyOfPropertyChange(nameof(LinkedRecipeDeclarationCompositionValueDomainKeys));
        }
    }

    public bool MixedDeclarations
    {
        get => _mixedDeclarations;
        set
        {
            if (_mixedDeclarations == value)
            {
                return;
            }

            _mixedDeclarations = value;
            NotifyOfPropertyChange(nameof(DeclarationIngredientOrCategoryDisplayValue));
            NotifyOfPropertyChange(nameof(DeclarationMethodDescription));
            NotifyOfPropertyChange(nameof(MixedDeclarations));
        }
    }

    public int? DeclarationMethodId
    {
        get => _declarationMethodId;
        set
        {
            if (Equals(_declarationMethodId, value))
            {
                return;
            }

            _declarationMethodId = value;
            // The method id also decides which values GetDeclarationValues keeps, hence the
            // display value notification.
            NotifyOfPropertyChange(nameof(DeclarationIngredientOrCategoryDisplayValue));
            NotifyOfPropertyChange(nameof(DeclarationMethod));
            NotifyOfPropertyChange(nameof(DeclarationMethodDescription));
            NotifyOfPropertyChange(nameof(DeclarationMethodId));
        }
    }

    public ListDeclarationMethod DeclarationMethod => GetListObject<ListDeclarationMethod>(DeclarationMethodId);

    [JsonIgnore]
    public string DeclarationMethodDescription
    {
        get
        {
            // Always return empty string when there are mixed declarations OR overwritten declarations
            if (MixedDeclarations || HasOverwrittenDeclaration)
            {
                return string.Empty;
            }

            // With no method id set, the translated default-method label is shown instead of a
            // looked-up method description.
            return DeclarationMethodId.HasValue ? DeclarationMethod.DescriptionOrNoDescription : BestmixToken.Field_DefaultDeclarationMethod.TokenTranslatedValue;
        }
    }


    /// <summary>
    /// Keeps only the declaration values whose method id equals this row's DeclarationMethodId, and
    /// returns null when DeclarationValues is null; this is the value source handed to the display
    /// helper.
    /// </summary>
    private List<IngredientDeclarationValue> GetDeclarationValues()
    {
        return DeclarationValues?.Where(x => x.DeclarationMethodId == DeclarationMethodId).ToList();
    }
}

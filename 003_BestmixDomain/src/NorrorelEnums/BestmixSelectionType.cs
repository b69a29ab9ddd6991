/*
 * Defines the selection subtypes for ingredients, recipes and rations as a framework domain
 * subtype, where the ration subtype requires the Feed feature. It converts both ways between a
 * selection type and its domain type by comparing names, and it throws for anything outside these
 * three. It also tells which list object types support selections.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.NorrorelEnums;

public class BestmixSelectionType : NorrorelDomainSubType
{
    #region Enumerator members
    [DefaultTranslation("Ingredient")]
    [DisplaySequence(1)]
    [ImageName("Selection")]
    public static BestmixSelectionType IngredientSelection;
    [DefaultTranslation("Recipe")]
    [DisplaySequence(2)]
    [ImageName("Selection")]
    public static BestmixSelectionType RecipeSelection;
    /// <summary>
    /// RequiredFeature("Feed") ties this member to the Feed feature.
    /// </summary>
    [DefaultTranslation("Ration")]
    [DisplaySequence(3)]
    [ImageName("Selection")]
    [RequiredFeature("Feed")]
    public static BestmixSelectionType RationSelection;
    #endregion
    #region Public methods
    /// <summary>
    /// Returns true when TList matches one of four list types under the framework Is extension, and
    /// false for any other list type.
    /// </summary>
    public static bool HasSelectionsFor<TList>() where TList : class, IListObject
    {
        return typeof(TList).Is<ListIngredient>()
               || typeof(TList).Is<ListRecipe>()
               || typeof(TList).Is<ListRation>()
               || typeof(TList).Is<ListProductMaster>();
    }
    #endregion

    #region INorrorelDomainSubType implementation

    /// <summary>
    /// Maps by Name, as the inverse of GetForDomainType. Any member added later without a branch
    /// here throws NotImplementedException.
    /// </summary>
    public NorrorelDomainType GetDomainType()
    {
        if (Name == IngredientSelection.Name) return BestmixDomainType.Ingredient;
        else if (Name == RecipeSelection.Name) return BestmixDomainType.Recipe;
        else if (Name == RationSelection.Name) return BestmixDomainType.Ration;
        else throw new NotImplementedException("Selection type " + Name + " is not yet implemented!");
    }
    #endregion
    #region Static methods
    /// <summary>
    /// Matches against BestmixDomainType names. For example, the Ration type name returns
    /// RationSelection, and an unknown or null name throws.
    /// </summary>
    public static BestmixSelectionType GetForDomainType(string domainTypeName)
    {
        if (domainTypeName == BestmixDomainType.Ingredient.Name) return IngredientSelection;
        else if (domainTypeName == BestmixDomainType.Recipe.Name) return RecipeSelection;
        else if (domainTypeName == BestmixDomainType.Ration.Name) return RationSelection;
        else throw new NotImplementedException("Selection type " + domainTypeName + " is not yet implemented!");
    }

    /// <summary>
    /// A null argument throws NotImplementedException instead of a NullReferenceException.
    /// Otherwise the conversion is GetDomainType, so `(NorrorelDomainType)RecipeSelection` yields
    /// BestmixDomainType.Recipe.
    /// </summary>
    public static explicit operator NorrorelDomainType(BestmixSelectionType selectionType)
    {
        if (selectionType is null)
            throw new NotImplementedException("Selection type cannot be null. Forgot to add new member in this enum?");
        return selectionType.GetDomainType();
    }
    public static new BestmixSelectionType GetByName(string name) { return (GetByName<BestmixSelectionType>(name)); }
    public static new List<BestmixSelectionType> GetAll() { return (GetAll<BestmixSelectionType>()); }
    #endregion
}

/*
 * Holds wizard state for creating products across multiple sites on top of SharedCreateProducts,
 * adding the copy post-processing choice, extra recipes, formula selection items and a lock
 * helper. Every setter goes through SetPropertyForRaisingEvent, which skips equal values and
 * raises PropertyChanged for each name it is given. PageCount and ExecuteCopy are computed from
 * CopySitesPostProcessingTypeName on each read.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Security;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.Dtos.Copy;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateMultipleSitesProducts;

public class SharedCreateProductsMultipleSites : SharedCreateProducts, ISharedCreateProductsMultipleSites, System.ComponentModel.INotifyPropertyChanged
{
    private string _copySitesPostProcessingTypeName;
    private List<int> _additionalRecipeIds;
    private List<Recipe> _additionalRecipes;
    private EntityLockHelper _entityLockHelper;
    /// <summary>
    /// Only this list starts non-null; the other fields stay null until they are set.
    /// </summary>
    private List<FormulaSelectionItem> _formulaSelectionItems = [];

    public SharedCreateProductsMultipleSites(INorrorelApiClient apiClient, RecipeBase entity, bool isEntityReadOnly, PermissionSet permissions, ApplicationSettings applicationSettings, EntityLockHelper entityLockHelper) : base(apiClient, entity, true, isEntityReadOnly, permissions, applicationSettings)
    {
        EntityLockHelper = entityLockHelper;
    }

    public string CopySitesPostProcessingTypeName
    {
        get => _copySitesPostProcessingTypeName;
        // PageCount and ExecuteCopy hold no state of their own, so a new type name raises changes
        // for them as well as for this property.
        set =>
            SetPropertyForRaisingEvent( ref _copySitesPostProcessingTypeName,
                                        value,
                                        nameof(PageCount),
                                        nameof(ExecuteCopy),
                                        nameof(CopySitesPostProcessingTypeName));
    }

    public List<int> AdditionalRecipeIds
    {
        get => _additionalRecipeIds;
        set => SetProperty( ref _additionalRecipeIds, value, nameof(AdditionalRecipeIds));
    }

    public List<Recipe> AdditionalRecipes
    {
        get => _additionalRecipes;
        set => SetProperty( ref _additionalRecipes, value, nameof(AdditionalRecipes));
    }

    public List<FormulaSelectionItem> FormulaSelectionItems
    {
        get => _formulaSelectionItems;
        set => SetProperty( ref _formulaSelectionItems, value, nameof(FormulaSelectionItems));
    }
    /// <summary>
    /// When ExecuteCopy is true for the current type name the wizard has 2 pages, otherwise 1.
    /// </summary>
    public int PageCount => ExecuteCopy ? 2 : 1;

    public bool ExecuteCopy => BestmixCopySitesPostProcessingType.ExecuteCopy(CopySitesPostProcessingTypeName);
    
    public EntityLockHelper EntityLockHelper { get => _entityLockHelper; set => SetProperty(ref _entityLockHelper, value, nameof(EntityLockHelper)); }  

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Single-name shorthand used by every setter except CopySitesPostProcessingTypeName.
    /// </summary>
    private void SetProperty<T>(ref T field, T value, string propertyName) =>
        SetPropertyForRaisingEvent(ref field, value, propertyName);

    /// <summary>
    /// Stores the value and raises a change for each given property name; an unchanged value
    /// raises nothing.
    /// </summary>
    private void SetPropertyForRaisingEvent<T>(ref T field, T value, params string[] propertyNames)
    {
        // Object.Equals compares references for the List properties. Replacing a list with a copy
        // of equal content still raises, while changing the held list and assigning it again
        // raises nothing.
        if (Equals(field, value))
            return;

        field = value;
        foreach (var propertyName in propertyNames)
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}

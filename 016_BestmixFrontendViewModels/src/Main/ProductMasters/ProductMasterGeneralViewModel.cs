/*
 * Builds the General tab of a product master edit view, and sets the keys and read-only state of
 * the parent's header form. The general form is rebuilt whole each time: on initialization, on
 * entity open, and when the recipe changes while packaging is enabled. Which fields it holds
 * depends on application settings and on the entity. Template property settings from the parent
 * are applied after each rebuild, so they match the newest fields. _lastLoadedRecipeId records
 * which recipe's packaging sets are loaded, so a refresh with the same recipe does no work.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters;

public class ProductMasterGeneralViewModel : EditViewModelPartBase<ProductMaster>, IProductMasterGeneralViewModel
{
    private NorrorelFormContext<ProductMaster> generalFormContext;
    /// <summary>
    /// This is set in OnInitialized; RefreshPackagingSets reads it and so depends on initialization
    /// having run first.
    /// </summary>
    private ApplicationSettings _appSettings;
    private int? _lastLoadedRecipeId;

    public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Navigation_General;

    public ProductMasterEditViewModel EditViewModel => ParentViewModel as ProductMasterEditViewModel;

    public NorrorelFormContext<ProductMaster> GeneralFormContext
    {
        get => generalFormContext;
        set
        {
            if (Equals(generalFormContext, value))
            {
                return;
            }

            generalFormContext = value;
            OnPropertyChanged();
        }
    }

    public NorrorelFormContext<ProductMaster> HeaderFormContext => EditViewModel.HeaderFormContext;

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        await CreateAndSetGeneralFormContext();
    }

    protected override async Task OnAfterEntityOpen()
    {
        await base.OnAfterEntityOpen();

        // The settings are read from the parent before the rebuild, then applied to the new
        // general form and to the parent's header form.
        var settings = EditViewModel.GetPropertySettings();

        await OnInitialized();

        GeneralFormContext.ApplyTemplateSettings(settings);

        HeaderFormContext.ApplyTemplateSettings(settings);
        // Validity is recalculated after the template settings, so it reflects any field changes
        // those settings make.
        HeaderFormContext.CalculateValidity(true);
    }

    public async Task RefreshPackagingSets()
    {
        if (!_appSettings.EnablePackaging)
        {
            return;
        }

        // With int? values, null equals null, so an entity that still has no recipe also returns
        // here. For example, a last loaded recipe of 5 and a current one of 7 goes on and reloads;
        // 5 and 5 stops.
        if (_lastLoadedRecipeId == Entity.RecipeId)
        {
            return;
        }

        // The chosen packaging set was picked from the previous recipe's list, so it is cleared
        // before that list is replaced.
        Entity.PackagingSetId = null;

        var settings = EditViewModel.GetPropertySettings();
        _lastLoadedRecipeId = Entity.RecipeId;
        await CreateAndSetGeneralFormContext();
        GeneralFormContext.ApplyTemplateSettings(settings);
    }

    /// <summary>
    /// Declared with new, so it hides the base method; it runs only when called through this type.
    /// </summary>
    public new async Task CustomizeHeaderFormContext(NorrorelFormContext<ProductMaster> formContext)
    {
        var codeField = formContext.GetField(x => x.Code);
        codeField.Key = (NorrorelFormFieldKey)ProductMasterFormFieldKey.Code;
        // The code field of a newly created entity is made read-only.
        if (IsNewlyCreatedEntity)
        {
            codeField.IsReadOnly = true;
        }

        formContext.GetField(x => x.Description).Key = (NorrorelFormFieldKey)ProductMasterFormFieldKey.Descr;
        formContext.GetField(x => x.ExtendedDescription).Key = (NorrorelFormFieldKey)ProductMasterFormFieldKey.ExtDescr;
        // A new entity gets the Folder field itself; an existing one gets the field for
        // Folder.DisplayValue. In both cases the same Folder key is set.
        if (IsNewlyCreatedEntity)
        {
            formContext.GetField(x => x.Folder).Key = (NorrorelFormFieldKey)ProductMasterFormFieldKey.Folder;
        }
        else
        {
            var fieldDescriptionFolder = formContext.GetField(x => x.Folder.DisplayValue);
            fieldDescriptionFolder.Key = (NorrorelFormFieldKey)ProductMasterFormFieldKey.Folder;
        }

        // The method has no real asynchronous work, so this completed task is awaited to keep the
        // async signature.
        await Task.CompletedTask;
    }

    private async Task CreateAndSetGeneralFormContext()
    {
        var formContext = new NorrorelFormContext<ProductMaster>();
        // A fresh settings object is made on each build, apart from _appSettings, so each rebuild
        // reads the settings as they are then.
        var appSettings = new ApplicationSettings(ApplicationServices.ClientContext);

        if (appSettings.UseArticles)
        {
            // The article list is fetched once per build, and the lookup's closure returns that
            // same list each time.
            var allArticles = await ApiClient.GetListObjects<ListArticle>();
            formContext
                .AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Article, x => x.Article, () => allArticles)
                .WithKey((NorrorelFormFieldKey)ProductMasterFormFieldKey.Article)
                .WithDisplayWidth(DisplayWidth.Medium);
        }

        formContext.AddFieldText(BestmixToken.Field_Site, x => x.Site, DisplayWidth.XSmall)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true)
            .WithKey((NorrorelFormFieldKey)ProductMasterFormFieldKey.Site);
        // The customer field is left out when CustomerId is -1.
        if (Entity.CustomerId != -1)
        {
            formContext.AddFieldText(BestmixToken.Field_Customer, x => x.Customer, DisplayWidth.XSmall)
                .WithIsReadOnly(true)
                .WithIsOneWayBinding(true)
                .WithKey((NorrorelFormFieldKey)ProductMasterFormFieldKey.Customer);
        }

        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.TranslateToken.TokenTranslatedValue, DisplayWidth.XSmall)
            .WithIsOneWayBinding(true)
            .WithIsReadOnly(true)
            .WithKey((NorrorelFormFieldKey)ProductMasterFormFieldKey.Type);
        formContext.AddFieldText(BestmixToken.Field_Template, x => x.ProductMasterTemplate, DisplayWidth.XSmall)
            .WithIsOneWayBinding(true)
            .WithIsReadOnly(true)
            .WithKey((NorrorelFormFieldKey)ProductMasterFormFieldKey.Template);
        formContext.AddFieldText(BestmixToken.Field_AnimalType, x => x.AnimalType, DisplayWidth.XSmall)
            .WithIsOneWayBinding(true)
            .WithIsReadOnly(true)
            .WithKey((NorrorelFormFieldKey)ProductMasterFormFieldKey.AnimalType);

        if (appSettings.UseStatuses)
        {
            // Only statuses whose ForDomainTypeName is the product master type are offered, sorted
            // by Sequence.
            var statuses = (await ApiClient.GetListObjects<ListStatus>(
                ApiFilter.ForField(nameof(Bestmix.Domain.ListObjects.ListStatus.ForDomainTypeName), BestmixDomainType.ProductMaster.Name)))
                .OrderBy(x => x.Sequence);

            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Status, x => x.Status, statuses)
                .WithKey((NorrorelFormFieldKey)FormulaFormFieldKey.Status);
        }

        if (appSettings.EnablePackaging)
        {
            // The recipe id is recorded here too, so a later RefreshPackagingSets with the same
            // recipe does nothing.
            _lastLoadedRecipeId = Entity.RecipeId;
            // Packaging sets are filtered by the entity's current RecipeId, so the lookup offers
            // only that recipe's sets.
            var packagingSetsToAdd = await ApiClient.GetListObjects<ListPackagingSet>(ApiFilter.ForField("RecipeId", Entity.RecipeId));

            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_PackagingSet, x => x.PackagingSet, () => packagingSetsToAdd)
                .WithKey((NorrorelFormFieldKey)ProductMasterFormFieldKey.PackagingSet);
        }

        formContext.AddFieldText(BestmixToken.Field_Memo, x => x.Memo, DisplayWidth.Medium)
                   .WithDisplayHeightInPixels(300)
                   .WithKey((NorrorelFormFieldKey)ProductMasterFormFieldKey.Memo);

        formContext.ApplyTemplateSettings(EditViewModel.GetPropertySettings());
        // The form reads Entity through a delegate, so it uses whatever entity the view model
        // holds at the time, not the one held when the form was built.
        formContext.DynamicEntity = () => Entity;
        // The new context is assigned last, once every field and setting is in place, so bound
        // views are notified only of the finished form.
        GeneralFormContext = formContext;
    }

}

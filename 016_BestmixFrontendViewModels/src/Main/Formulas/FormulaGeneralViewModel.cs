/*
 * Builds the General tab of a formula edit screen for a product, recipe or ration.
 * OnAfterEntityOpen first builds a form context whose fields depend on TFormula, the entity's
 * customer and subtype, application settings and permissions, then loads the tag list. Field
 * callbacks mark the formula's general changes dirty, while location and animal group edits go
 * through shared functions. The read-only state of the active and default version checkboxes comes
 * from the entity's ActiveVersion, the type and a flag that SetDefaultVersion sets; it is worked
 * out when the form is built and again on each refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Customers;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;
using Caliburn.Micro;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaGeneralViewModel<TFormula> : FormulaEditViewModelPartBase<TFormula> where TFormula : Formula
    {
        /// <summary>
        /// Holds the built form; it is replaced as a whole through the property, so bindings see
        /// one change notification.
        /// </summary>
        private NorrorelFormContext<TFormula> _generalFormContext;
        /// <summary>
        /// Backing value for IsActiveVersionCheckBoxReadOnly, which
        /// IsDefaultVersionCheckBoxReadOnly also depends on.
        /// </summary>
        private bool _isActiveVersionCheckBoxReadOnly;
        /// <summary>
        /// Stays null until OnAfterEntityOpen has loaded tags, so AllTagCodes is null until then as
        /// well.
        /// </summary>
        private IList<ListTag> _allTags;
        private bool _hasCreatePermissionOnTagFolder;
        private readonly ApplicationSettings _appSettings;
        /// <summary>
        /// Optional callback from the constructor; the status field's change handler invokes it
        /// only when it is not null.
        /// </summary>
        private readonly Func<ListStatus, Task> _statusWasChanged;

        /// <summary>
        /// Is only ever set to true, in SetDefaultVersion. Once set, an ActiveVersion of true no
        /// longer makes the active version checkbox read-only.
        /// </summary>
        private bool _defaultVersionChangedByStatus;

        public FormulaGeneralViewModel(FormulaOpenedFrom formulaOpenedFrom, Func<ListStatus, Task> statusWasChanged = null)
        {
            // IsReadOnly is get-only, so opening from a Multiblend main or sub recipe fixes the
            // whole tab as read-only for this instance's lifetime.
            IsReadOnly = formulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe);
            _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);

            // The user setting is stored as JSON and parsed to a nullable int. When it is absent
            // it falls back to the application's default tag folder.
            var productTagFolderId =
                UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProduct_ProductTagFolderId.Name)
                    .FromJson<int?>()
                ?? _appSettings.DefaultProductTagFolderId;

            // Create permission is checked against a temporary Tag in that folder. If both sources
            // are null, GetValueOrDefault gives folder 0.
            HasCreatePermissionOnTagFolder = Permissions.HasDataPermission(new Tag
            {
                FolderId = productTagFolderId.GetValueOrDefault()
            }, EntityPermission.Create);
            _statusWasChanged = statusWasChanged;
        }

        public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Navigation_General;
        /// <summary>
        /// Null when the parent is not a FormulaEditViewModel of the same TFormula.
        /// ApplyTemplateSettings and PushPullFrameworkChanged call through it.
        /// </summary>
        public FormulaEditViewModel<TFormula> FormulaEditViewModel => ParentViewModel as FormulaEditViewModel<TFormula>;

        public NorrorelFormContext<TFormula> GeneralFormContext
        {
            get => _generalFormContext;
            set
            {
                // Equals skips the notification when the same context is assigned again.
                if (Equals(_generalFormContext, value))
                {
                    return;
                }

                _generalFormContext = value;
                OnPropertyChanged(nameof(GeneralFormContext));
            }
        }

        /// <summary>
        /// These compare the generic argument exactly, so a TFormula derived from Product, Recipe
        /// or Ration does not count.
        /// </summary>
        protected bool IsProduct => typeof(TFormula) == typeof(Product);
        protected bool IsRecipe => typeof(TFormula) == typeof(Recipe);
        protected bool IsRation => typeof(TFormula) == typeof(Ration);
        public bool IsReadOnly { get; }

        public bool IsActiveVersionCheckBoxReadOnly
        {
            get => _isActiveVersionCheckBoxReadOnly;
            internal set
            {
                if (_isActiveVersionCheckBoxReadOnly == value)
                {
                    return;
                }

                _isActiveVersionCheckBoxReadOnly = value;
                // The default checkbox's state is derived from this one, so both are notified.
                OnPropertyChanged(nameof(IsDefaultVersionCheckBoxReadOnly));
                OnPropertyChanged(nameof(IsActiveVersionCheckBoxReadOnly));
            }
        }

        /// <summary>
        /// A locked active checkbox always locks the default one. Otherwise it is read-only for a
        /// Recipe that StatusSettingsHelper says cannot save a default version, or when the tab is
        /// read-only, since &amp;&amp; binds before ||. For example, an unlocked active checkbox, a
        /// recipe that may save a default version and an editable tab give false.
        /// </summary>
        public bool IsDefaultVersionCheckBoxReadOnly
        {
            get
            {
                if (!IsActiveVersionCheckBoxReadOnly)
                {
                    return Entity is Recipe recipe && !StatusSettingsHelper.CanSaveDefaultVersion(recipe) || IsReadOnly;
                }

                return true;
            }
        }

        public IList<ListTag> AllTags
        {
            get => _allTags;
            private set
            {
                if (Equals(_allTags, value))
                {
                    return;
                }

                _allTags = value;
                // AllTagCodes is computed from AllTags, so bindings to it are told to re-read.
                OnPropertyChanged(nameof(AllTagCodes));
                OnPropertyChanged(nameof(AllTags));
            }
        }

        /// <summary>
        /// Codes are sorted alphabetically. The result is null while AllTags is null.
        /// </summary>
        public IList<string> AllTagCodes => AllTags?.Select(x => x.Code).OrderBy(x => x).ToList();

        public bool HasCreatePermissionOnTagFolder
        {
            get => _hasCreatePermissionOnTagFolder;
            private set
            {
                if (_hasCreatePermissionOnTagFolder == value)
                {
                    return;
                }

                _hasCreatePermissionOnTagFolder = value;
                OnPropertyChanged(nameof(HasCreatePermissionOnTagFolder));
            }
        }

        /// <summary>
        /// The form is built before tags load; the tag field reads AllTagCodes through a lambda, so
        /// it sees the tags once they arrive.
        /// </summary>
        protected override async Task OnAfterEntityOpen()
        {
            await CreateAndSetGeneralFormContext();

            AllTags = await ApiClient.GetListObjects<ListTag>();
        }

        protected override Task OnAfterEntityRefresh()
        {
            // Precedence makes this (ActiveVersion && !flag) || IsRation. For example, an active
            // recipe gives true; after SetDefaultVersion set the flag it gives false; a ration is
            // always true.
            IsActiveVersionCheckBoxReadOnly = Entity.ActiveVersion && !_defaultVersionChangedByStatus || IsRation;
            return base.OnAfterEntityRefresh();
        }

        /// <summary>
        /// Adds fields in display order, each with a form field key, then applies template settings
        /// and the entity accessor. The finished context is assigned to GeneralFormContext only at
        /// the end, so bindings never see a half-built form.
        /// </summary>
        private async Task CreateAndSetGeneralFormContext()
        {
            var formContext = new NorrorelFormContext<TFormula>();

            // An as cast gives null unless TFormula is exactly Recipe or Product. The recipe-only
            // and product-only fields further down are added through these typed contexts.
            NorrorelFormContext<Recipe> recipeContext = formContext as NorrorelFormContext<Recipe>;
            NorrorelFormContext<Product> productContext = formContext as NorrorelFormContext<Product>;

            // The article lookup exists only when articles are in use. Only the recipe variant
            // passes a change callback that marks the general changes dirty.
            if (_appSettings.UseArticles)
            {
                if (Entity is Recipe)
                {
                    IList<ListArticle> allArticles;
                    using (var tracker = NorrorelTracker.StartRequest("FormulaGeneralViewModel.GetListArticles()"))
                    {
                        allArticles = await ApiClient.GetListObjects<ListArticle>();
                    }

                    recipeContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Article, x => x.Article, () => allArticles,
                            null, NorrorelApiFunction.SetForeignKey, x =>
                            {
                                Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.General);
                                return Task.CompletedTask;
                            })
                        .WithKey(FormFieldKeys.FormulaFormFieldKey.Article)
                        .WithIsReadOnly(IsReadOnly)
                        .WithDisplayWidth(DisplayWidth.LargeMaximum600);
                }

                if (Entity is Product)
                {
                    IList<ListArticle> allArticles;
                    using (var tracker = NorrorelTracker.StartRequest("FormulaGeneralViewModel.GetListArticles()"))
                    {
                        allArticles = await ApiClient.GetListObjects<ListArticle>();
                    }

                    productContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Article, x => x.Article, () => allArticles,
                            null, NorrorelApiFunction.SetForeignKey)
                        .WithKey(FormFieldKeys.FormulaFormFieldKey.Article)
                        .WithIsReadOnly(IsReadOnly)
                        .WithDisplayWidth(DisplayWidth.LargeMaximum600);
                }
            }

            // Products always show the version number; other formulas show it only with recipe
            // versions on. The checkbox read-only state is set here, before the checkbox fields
            // that read it are added.
            if (_appSettings.UseRecipeVersions || IsProduct)
            {
                IsActiveVersionCheckBoxReadOnly = Entity.ActiveVersion && !_defaultVersionChangedByStatus || IsRation;
                NotifyOfPropertyChange(() => IsDefaultVersionCheckBoxReadOnly);

                formContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Version,
                        DisplayWidth.ExtraSmall)
                    .WithIsReadOnly(true)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.Version);
            }

            // Products get an active version checkbox; other formulas with recipe versions get a
            // default version checkbox bound to the same ActiveVersion property. Both re-evaluate
            // their read-only lambdas dynamically.
            if (IsProduct)
            {
                formContext.AddFieldCheckBox(BestmixToken.Field_ActiveVersion, x => x.ActiveVersion)
                    .WithDynamicIsReadOnly(() => IsActiveVersionCheckBoxReadOnly)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.ActiveVersion);
            }
            else if (_appSettings.UseRecipeVersions)
            {
                formContext.AddFieldCheckBox(BestmixToken.Field_DefaultVersion, x => x.ActiveVersion, x =>
                    {
                        Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.General);
                        return Task.CompletedTask;
                    })
                    .WithDynamicIsReadOnly(() => IsDefaultVersionCheckBoxReadOnly)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.DefaultVersion);
            }

            // Version information is shown for products, and for recipes only with recipe versions
            // on; rations never show it.
            if (IsProduct || (IsRecipe && _appSettings.UseRecipeVersions))
            {
                formContext.AddFieldMultiLanguage(NorrorelTranslateToken.Field_VersionInformation, x => x.VersionInformation, DisplayWidth.ExtraLarge, x =>
                    {
                        Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.General);
                        return Task.CompletedTask;
                    })
                    .WithIsReadOnly(IsReadOnly)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.VersionInformation);
            }

            formContext.AddFieldText(BestmixToken.Field_Site, x => x.Site, DisplayWidth.Medium)
                .WithIsReadOnly(true)
                .WithIsOneWayBinding()
                .WithKey(FormFieldKeys.FormulaFormFieldKey.Site);

            // A CustomerId of -1 hides the customer field here. Further down it also selects the
            // general permission version and the API-loaded livestock stages.
            if (Entity.CustomerId != -1)
            {
                formContext.AddFieldText(BestmixToken.Field_Customer, x => x.Customer, DisplayWidth.Medium)
                    .WithIsReadOnly(true)
                    .WithIsOneWayBinding()
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.Customer);
            }

            NorrorelFilter<CustomerAnimalGroupsValue> customerAnimalGroupModelFilter;
            NorrorelGridContext<BlobValueWithCodeDesc> customerAnimalGroupsGridContext;
            // Non-products get location and animal group lookups sourced from the customer's
            // blobs. Both are visible only when Customer.Id is above 0.
            if (!IsProduct)
            {
                // When the entity has a model animal group name, the animal group lookup is
                // filtered to it; otherwise no filter is used. The grid reads this captured
                // variable through a lambda.
                customerAnimalGroupModelFilter = Entity.ModelAnimalGroupName != null
                    ? new NorrorelFilter<CustomerAnimalGroupsValue>(x => x.ModelAnimalGroupName, Entity.ModelAnimalGroupName)
                    : null;

                var customerLocationsGridContext = CommonGridContexts.CreateGridContextForCodeDescriptionBlob(
                    () => Entity.Customer.Locations);
                customerLocationsGridContext.UserSettings =
                    (UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                        .Formula_Edit_LocationLookupGrid));
                // The lookup window setting is created with 800 and 600 passed as its size values;
                // the animal group lookup below does the same.
                customerLocationsGridContext.UserSettingsForLookupEdit =
                    UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey
                        .Formula_Edit_LocationLookup, 800, 600);

                formContext.AddFieldLookupedit(
                    BestmixToken.Field_Location, x => x.LocationCode,
                    customerLocationsGridContext, DisplayWidth.Medium,
                    SetLocation)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.Location)
                    .WithIsVisible(Entity.Customer.Id > 0)
                    .WithIsReadOnly(IsReadOnly);

                customerAnimalGroupsGridContext = CommonGridContexts.CreateGridContextForCodeDescriptionBlob(
                    () => Entity.Customer.AnimalGroups, null, () => customerAnimalGroupModelFilter);

                customerAnimalGroupsGridContext.UserSettings =
                    (UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                        .Formula_Edit_AnimalGroupLookupGrid));
                customerAnimalGroupsGridContext.UserSettingsForLookupEdit =
                    UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey
                        .Formula_Edit_AnimalGroupLookup, 800, 600);

                formContext.AddFieldLookupedit(
                    BestmixToken.Field_AnimalGroup, x => x.AnimalGroupCode,
                    customerAnimalGroupsGridContext, DisplayWidth.Medium,
                    SetAnimalGroup)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.AnimalGroup)
                    .WithIsVisible(Entity.Customer.Id > 0)
                    .WithIsReadOnly(IsReadOnly);
            }

            formContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubTypeShort, DisplayWidth.Medium)
                .WithIsOneWayBinding()
                .WithIsReadOnly(true)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.Type);

            // The push/pull framework lookup appears only for recipes without a customer and lists
            // frameworks of the Recipes subtype. A change rebuilds the parent's framework view.
            if (IsRecipe && !Entity.HasCustomer)
            {
                IList<ListPushPullFramework> recipeTypes;
                using (var tracker = NorrorelTracker.StartRequest("FormulaGeneralViewModel.GetListPushPullFrameworks()"))
                {
                    recipeTypes = await ApiClient.GetListObjects<ListPushPullFramework>();
                }

                var filter = new NorrorelFilter<ListPushPullFramework>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equal,
                    BestmixPushPullFrameworkType.Recipes.Name);

                formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_PushPullFramework, x => x.PushPullFramework, recipeTypes,
                        filter, null, x => PushPullFrameworkChanged())
                    .WithIsReadOnly(IsReadOnly)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.PushPullFramework);
            }

            if (!IsProduct)
            {
                formContext.AddFieldText(BestmixToken.Field_Template, x => x.FormulaTemplate)
                    .WithIsOneWayBinding()
                    .WithIsReadOnly(true)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.Template);
            }

            if (!IsProduct)
            {
                formContext.AddFieldText(BestmixToken.Field_ModelAnimalGroup,
                        x => x.ModelAnimalGroup.TranslateToken.TokenTranslatedValue)
                    .WithIsOneWayBinding()
                    .WithIsReadOnly(true)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.ModelAnimalGroup);
            }

            formContext.AddFieldText(BestmixToken.Field_AnimalType, x => x.AnimalType)
                .WithIsOneWayBinding()
                .WithIsReadOnly(true)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.AnimalType);

            // The customer or general permission version name is passed to the status field
            // according to whether the formula has a customer.
            var hasCustomerPermissionVersion = Entity.CustomerId != -1
                ? PermissionVersions.HasCustomerPermissionVersion.Customer.Name
                : PermissionVersions.HasCustomerPermissionVersion.General.Name;

            // The status is read-only when the tab is read-only, in view mode, or without update
            // access. A status change runs the optional callback, re-evaluates the default
            // checkbox lock and marks the general changes dirty.
            await FormulaFormContextHelper.AddStatusField(formContext, _appSettings, this, EntityPermission.Update,
                IsReadOnly || IsViewMode || !HasAccessUpdate, IsRecipe, hasCustomerPermissionVersion,
                x =>
                {
                    _statusWasChanged?.Invoke(x);
                    NotifyOfPropertyChange(() => IsDefaultVersionCheckBoxReadOnly);
                    Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.General);
                    return Task.CompletedTask;
                });

            // Recipe-only fields: the copied-from text, which is display only, and the validity
            // dates.
            if (recipeContext != null)
            {
                recipeContext
                    .AddFieldText(
                        BestmixToken.Field_CopiedFrom,
                        x => x.CopiedFromDisplayValue,
                        DisplayWidth.ExtraLarge)
                    .WithIsReadOnly(true)
                    .WithIsOneWayBinding()
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.CopiedFrom);

                recipeContext.AddFieldDateTime(
                        FormFieldKeys.FormulaFormFieldKey.ValidFrom.TranslateToken,
                        x => x.ValidFromLocal,
                        DisplayWidth.Medium)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.ValidFrom);
                recipeContext.AddFieldDateTime(
                        FormFieldKeys.FormulaFormFieldKey.ValidTill.TranslateToken,
                        x => x.ValidTillLocal,
                        DisplayWidth.Medium)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.ValidTill);
            }

            // Livestock stage is offered only for absolute rations not formulated as a
            // concentrate, and only with the Feed feature.
            if (Entity.DomainSubType.Name == BestmixRationSubType.AbsoluteRation.Name
                && !Entity.FormulateAsConcentrate && Permissions.HasFeature(
                    BestmixFeature.Feed))
            {
                IList<ListLivestockStage> allLivestockStages;
                using (var tracker = NorrorelTracker.StartRequest("FormulaGeneralViewModel.GetListLivestockStages()"))
                {
                    if (Entity.CustomerId != -1)
                    {
                        // A ration with a customer takes the main customer's stage selection,
                        // keeping only readable stages. This relies on GetMainCustomerForRation,
                        // which returns null here unless overridden.
                        allLivestockStages = GetMainCustomerForRation().LivestockData.LivestockStageSelection
                            .Select(ls => ls.LivestockStage)
                            .Where(lls => lls.HasReadPermission)
                            .ToList();
                    }
                    else
                    {
                        // Without a customer, the stages come from the API filtered on
                        // HasReadPermission.
                        allLivestockStages = await ApiClient.GetListObjects<ListLivestockStage>(
                            ApiFilter.ForField("HasReadPermission", true));
                    }
                }

                (formContext as NorrorelFormContext<Ration>)!.AddFieldForeignKeyLookup(
                    this, this, BestmixToken.Field_LivestockStage,
                    x => x.LivestockStage, allLivestockStages)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.LivestockStage);
            }

            // Sequence is editable for recipes and rations unless the tab is read-only; changing
            // it marks the general changes dirty.
            if (!IsProduct)
            {
                formContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Sequence,
                        x => x.Sequence, DisplayWidth.ExtraSmall, x =>
                        {
                            Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.General);
                            return Task.CompletedTask;
                        })
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.Sequence)
                    .WithIsReadOnly(IsProduct || IsReadOnly);
            }

            // Products get validity dates and, with product tags enabled, a tag editor. Creating
            // new tags needs both Tag domain create permission and the folder permission from the
            // constructor.
            if (productContext != null)
            {
                productContext.AddFieldDateTime(
                        FormFieldKeys.FormulaFormFieldKey.ValidFrom.TranslateToken,
                        x => x.ValidFromLocal,
                        DisplayWidth.Medium)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.ValidFrom);
                productContext.AddFieldDateTime(
                        FormFieldKeys.FormulaFormFieldKey.ValidTill.TranslateToken,
                        x => x.ValidTillLocal,
                        DisplayWidth.Medium)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.ValidTill);

                if (_appSettings.UseProductTags && Entity is Product product)
                {
                    productContext.AddFieldTokenEditComboBox(
                            FormFieldKeys.FormulaFormFieldKey.Tags.TranslateToken,
                            x => x.LinkedTagCodes,
                            DisplayWidth.LargeMaximum600,
                            () => AllTagCodes,
                            (IEnumerable x) => SharedProductTagsViewModelHelper.OnTagEdited(x, AllTags,
                                product.LinkedTags))
                        .WithAllowCreateNew(Permissions.HasPermissionForGivenDomainType(
                                                BestmixDomainType.Tag,
                                                EntityPermission.Create) &&
                                            HasCreatePermissionOnTagFolder)
                        .WithKey(FormFieldKeys.FormulaFormFieldKey.Tags);
                }
            }
            else
            {
                // Every non-product gets a report customer lookup instead of the product fields.
                IList<ListCustomer> allCustomers;
                using (var tracker = NorrorelTracker.StartRequest("FormulaGeneralViewModel.GetListCustomers()"))
                {
                    allCustomers = await ApiClient.GetListObjects<ListCustomer>();
                }

                // With NorrorelApiFunction.Nothing the callback writes ReportCustomerId itself;
                // clearing the selection sets it to null.
                formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ReportCustomer, x => x.ReportCustomer, allCustomers,
                        null, NorrorelApiFunction.Nothing, x =>
                        {
                            Entity.ReportCustomerId = x?.Id;
                            Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.General);
                            return Task.CompletedTask;
                        }, false, false, null, false, false, null, true)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.CustomerForReport)
                    .WithIsReadOnly(IsReadOnly);
            }

            // Memo is shown on every formula type as a 300 pixel tall text area.
            formContext
                .AddFieldText(BestmixToken.Field_Memo, x => x.Memo, DisplayWidth.ExtraLarge)
                .WithDisplayHeightInPixels(300)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.Memo)
                .WithIsReadOnly(IsReadOnly);

            using (var formContextTracker = NorrorelTracker.StartRequest("FormulaGeneralViewModel.ApplyTemplateSettings()"))
            {
                // Template settings from the parent are applied after all fields exist, so they
                // reach every field added above.
                formContext.ApplyTemplateSettings(FormulaEditViewModel.GetPropertySettings());
            }

            using (var dynamicEntityTracker = NorrorelTracker.StartRequest("FormulaGeneralViewModel.SetDynamicEntity()"))
            {
                // A lambda rather than a value, so the form always reads the current Entity.
                formContext.DynamicEntity = () => Entity;
            }

            using (var generalContextTracker = NorrorelTracker.StartRequest("FormulaGeneralViewModel.SetGeneralFormContext()"))
            {
                // This assignment raises the change notification the view binds to.
                GeneralFormContext = formContext;
            }
        }

        public async Task SetLocation(object arg)
        {
            // Compares as strings, so a null argument matches a null code. An unchanged value or a
            // missing entity skips the shared function call.
            if (Entity == null || Entity.LocationCode == arg?.ToString())
            {
                return;
            }

            // The location change itself is done by the shared SetLocation function, which
            // receives the code as a string argument.
            await ExecuteSharedFunction(SharedFunction.SetLocation, Entity, new FunctionArgument().WithString(arg?.ToString()));
        }

        public async Task SetAnimalGroup(object arg)
        {
            // Same guard as SetLocation, applied to the animal group code.
            if (Entity == null || Entity.AnimalGroupCode == arg?.ToString())
            {
                return;
            }

            await ExecuteSharedFunction(SharedFunction.SetAnimalGroup, Entity, new FunctionArgument().WithString(arg?.ToString()));
        }

        public override List<string> GetFieldsForValidation()
        {
            // Validation covers the fields bound in both the parent's header form and this general
            // form.
            return GetBoundFields(ParentViewModel.HeaderFormContext, GeneralFormContext);
        }

        /// <summary>
        /// The customer whose livestock stages a customer ration offers; only a ration has one.
        /// </summary>
        protected virtual Customer GetMainCustomerForRation() => null;

        private Task PushPullFrameworkChanged()
        {
            // The parent rebuilds its framework view before the change is marked dirty.
            FormulaEditViewModel.SetFrameworkViewModel();
            Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.General);
            return Task.CompletedTask;
        }

        internal void SetDefaultVersion(bool value)
        {
            // Acts only when a recipe is switched to default and is not yet active. It does not
            // touch the checkbox lock at once; the flag takes effect in the next refresh or form
            // build.
            if (Entity is Recipe && value && !Entity.ActiveVersion)
            {
                Entity.ActiveVersion = true;
                Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.General);
                _defaultVersionChangedByStatus = true;
            }
        }
    }
}

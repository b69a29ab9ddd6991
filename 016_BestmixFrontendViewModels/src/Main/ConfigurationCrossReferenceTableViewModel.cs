/*
 * Builds and maintains the form in which an import or export Configuration picks, for each kind of
 * domain object, a cross reference table or, for some kinds, an expression. OnInitialized chooses
 * the import or export builder. The builder loads the readable tables and expressions, adds the
 * "only with cross references" checkbox, and then adds the lookups that GetTokens allows for the
 * configuration's composed type, sorted by translated label. Every lookup callback ends in
 * SetSettingsForeignKey, which passes the chosen id and the settings property name to
 * ExecuteSharedFunction or ExecuteFunction and marks the view model dirty. RelationTableSelected
 * is recomputed on each table change, and the checkbox stays enabled only while at least one table
 * remains chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main
{
/// <summary>
/// Entity is the Configuration being edited and comes from EditViewModelPartBase; apart from the
/// null check in OnInitialized, members read Entity.Settings directly. They therefore assume that
/// Entity and its Settings are set whenever OnInitialized, the token methods and the lookup
/// callbacks run.
/// </summary>
public class ConfigurationCrossReferenceTableViewModel : EditViewModelPartBase<Configuration>
{
    /// <summary>
    /// Backing field for IsDirty, written only through that property so change notifications fire.
    /// It is reset to false at the start of OnInitialized and set to true after each foreign key
    /// write and each checkbox change.
    /// </summary>
    private bool _isDirty;
    /// <summary>
    /// Read from the client context once at construction. The token methods consult UseStatuses and
    /// UseDimensions from it to decide whether the status and dimension lookups are offered.
    /// </summary>
    private readonly ApplicationSettings _appSettings;
    /// <summary>
    /// Chooses between ExecuteSharedFunction and ExecuteFunction in SetSettingsForeignKey; it is
    /// readonly, so the choice is fixed for the lifetime of the view model.
    /// </summary>
    private readonly bool _useSharedFunctions;
    private INorrorelFormContext _referenceSettingsFormContext;
    /// <summary>
    /// Backing field for RelationTableSelected; it starts false and is set from the stored table
    /// ids in OnInitialized.
    /// </summary>
    private bool _relationTableSelected;
    /// <summary>
    /// Backing field for IsOpenedFromWizard; it is given by the constructor and can be changed
    /// through the public setter.
    /// </summary>
    private bool _isOpenedFromWizard;

    /// <summary>
    /// The constructor only stores the two flags and loads application settings. No form is built
    /// until OnInitialized runs, so ReferenceSettingsFormContext is null before then.
    /// </summary>
    public ConfigurationCrossReferenceTableViewModel(bool isOpenedFromWizard, bool useSharedFunctions)
    {
        _useSharedFunctions = useSharedFunctions;
        // ApplicationSettings is created from ApplicationServices.ClientContext here, so the
        // values the token methods see are the ones current when the view model was constructed.
        _appSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        _isOpenedFromWizard = isOpenedFromWizard;
    }

    /// <summary>
    /// The internal setter lets other code in the same assembly set or reset the flag. The equality
    /// guard means repeated true assignments after several edits raise PropertyChanged only on the
    /// first change from false.
    /// </summary>
    public bool IsDirty
    {
        get => _isDirty;
        internal set
        {
            if (_isDirty == value)
            {
                return;
            }

            _isDirty = value;
            OnPropertyChanged(nameof(IsDirty));
        }
    }

    /// <summary>
    /// The context is replaced as a whole on each initialization rather than modified in place, so
    /// a view bound to it receives a new context through PropertyChanged. Null means the
    /// configuration is neither an import nor an export, or has no domain type, and no reference
    /// settings are shown.
    /// </summary>
    public INorrorelFormContext ReferenceSettingsFormContext
    {
        get => _referenceSettingsFormContext;
        private set
        {
            // The static object.Equals treats two nulls as equal and a null and a non-null as
            // different, so assigning null twice, or the same context twice, raises no
            // notification.
            if (Equals(_referenceSettingsFormContext, value))
            {
                return;
            }

            _referenceSettingsFormContext = value;
            OnPropertyChanged(nameof(ReferenceSettingsFormContext));
        }
    }

    /// <summary>
    /// True while at least one cross reference table id is set in the settings; expression ids do
    /// not count. The checkbox added by both form builders reads it through WithDynamicIsEnabled,
    /// and RelationTableChanged clears OnlyImportExportWithReferences whenever it becomes false.
    /// </summary>
    public bool RelationTableSelected
    {
        get => _relationTableSelected;
        private set
        {
            if (_relationTableSelected == value)
            {
                return;
            }

            _relationTableSelected = value;
            OnPropertyChanged(nameof(RelationTableSelected));
        }
    }

    /// <summary>
    /// Within this class it is read only by OnInitialized, so changing it after initialization does
    /// not alter a form that is already built. It decides between setting
    /// HideLookupEditValueWhenNoPermission on grid fields and calling
    /// ConfigurationHelper.RemoveBlockedListObjects.
    /// </summary>
    public bool IsOpenedFromWizard
    {
        get => _isOpenedFromWizard;
        set
        {
            if (_isOpenedFromWizard == value)
            {
                return;
            }

            _isOpenedFromWizard = value;
            OnPropertyChanged(nameof(IsOpenedFromWizard));
        }
    }

    /// <summary>
    /// There is one pair per kind that offers both modes. Each compares the stored type name string
    /// with the table or expression type name, so both are false when the stored name is null or
    /// any other value. These getters raise no notifications themselves: SetSettingsEnum raises
    /// both of a pair after writing the name, and the long AddCRTLookup uses them as dynamic
    /// visibility for the expression and table lookups.
    /// </summary>
    public bool IngredientCrossReferenceVisible => Entity.Settings.IngredientCrossReferenceTypeName == BestmixCrossReferenceType.CrossReferenceTable.Name;
    public bool IngredientExpressionVisible => Entity.Settings.IngredientCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name;
    public bool NutrientCrossReferenceVisible => Entity.Settings.NutrientCrossReferenceTypeName == BestmixCrossReferenceType.CrossReferenceTable.Name;
    public bool NutrientExpressionVisible => Entity.Settings.NutrientCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name;
    public bool SiteCrossReferenceVisible => Entity.Settings.SiteCrossReferenceTypeName == BestmixCrossReferenceType.CrossReferenceTable.Name;
    public bool SiteExpressionVisible => Entity.Settings.SiteCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name;
    public bool RationCrossReferenceVisible => Entity.Settings.RationCrossReferenceTypeName == BestmixCrossReferenceType.CrossReferenceTable.Name;
    public bool RationExpressionVisible => Entity.Settings.RationCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name;
    public bool RecipeCrossReferenceVisible => Entity.Settings.RecipeCrossReferenceTypeName == BestmixCrossReferenceType.CrossReferenceTable.Name;
    public bool RecipeExpressionVisible => Entity.Settings.RecipeCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name;
    public bool ProductMasterCrossReferenceVisible => Entity.Settings.ProductMasterCrossReferenceTypeName == BestmixCrossReferenceType.CrossReferenceTable.Name;
    public bool ProductMasterExpressionVisible => Entity.Settings.ProductMasterCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name;
    public bool AnimalTypeCrossReferenceVisible => Entity.Settings.AnimalTypeCrossReferenceTypeName == BestmixCrossReferenceType.CrossReferenceTable.Name;
    public bool AnimalTypeExpressionVisible => Entity.Settings.AnimalTypeCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name;
    public bool ParameterCrossReferenceVisible => Entity.Settings.ParameterCrossReferenceTypeName == BestmixCrossReferenceType.CrossReferenceTable.Name;
    public bool ParameterExpressionVisible => Entity.Settings.ParameterCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name;

    /// <summary>
    /// Rebuilds the whole reference settings form from the current Entity. For anything other than
    /// an import or export configuration with a domain type, it returns early with a null form
    /// context. The table flag is computed from the saved ids before the form is built, and the
    /// context must exist before the permission or wizard step at the end reads its fields.
    /// </summary>
    public override async Task OnInitialized()
    {
        // The dirty flag is cleared first, so a re-initialization starts clean even when it takes
        // the early return below.
        IsDirty = false;

        // The null-conditional access makes both flags false when Entity is null, so a missing
        // entity takes the early return instead of throwing. A configuration type that matches but
        // has a null DomainTypeName is treated the same way.
        var isImport = Entity?.ConfigurationTypeName == BestmixConfigurationType.Import.Name && Entity?.DomainTypeName != null;
        var isExport = Entity?.ConfigurationTypeName == BestmixConfigurationType.Export.Name && Entity?.DomainTypeName != null;

        // Clearing the context here matters on re-initialization: a form built earlier for an
        // import or export configuration would otherwise stay visible after the entity changes to
        // another type.
        if (!isImport && !isExport)
        {
            ReferenceSettingsFormContext = null;
            return;
        }

        // Seeds the flag from the stored settings: it is true if any of the listed table ids has a
        // value. RelationTableChanged repeats the same properties in the same order, so a new
        // cross reference kind has to appear in both lists for the checkbox to enable correctly.
        // Expression ids are not checked, so a configuration that uses only expressions starts
        // with the checkbox disabled.
        RelationTableSelected = Entity.Settings.IngredientPricelistCrossReferenceTableId.HasValue
                                || Entity.Settings.IngredientCrossReferenceTableId.HasValue
                                || Entity.Settings.RecipeCrossReferenceTableId.HasValue
                                || Entity.Settings.RationCrossReferenceTableId.HasValue
                                || Entity.Settings.ProductMasterCrossReferenceTableId.HasValue
                                || Entity.Settings.SiteCrossReferenceTableId.HasValue
                                || Entity.Settings.CustomerCrossReferenceTableId.HasValue
                                || Entity.Settings.NutrientCrossReferenceTableId.HasValue
                                || Entity.Settings.AnimalTypeCrossReferenceTableId.HasValue
                                || Entity.Settings.ReportDefinitionCrossReferenceTableId.HasValue
                                || Entity.Settings.ParameterCrossReferenceTableId.HasValue
                                || Entity.Settings.LibraryCrossReferenceTableId.HasValue
                                || Entity.Settings.EquationCrossReferenceTableId.HasValue
                                || Entity.Settings.UnitCrossReferenceTableId.HasValue
                                || Entity.Settings.CoefficientCrossReferenceTableId.HasValue
                                || Entity.Settings.LookupTableCrossReferenceTableId.HasValue
                                || Entity.Settings.UnitSystemCrossReferenceTableId.HasValue
                                || Entity.Settings.SampleCrossReferenceTableId.HasValue
                                || Entity.Settings.DataLanguageCrossReferenceTableId.HasValue
                                || Entity.Settings.IngredientTemplateCrossReferenceTableId.HasValue
                                || Entity.Settings.CoefficientSetCrossReferenceTableId.HasValue
                                || Entity.Settings.LabCrossReferenceTableId.HasValue
                                || Entity.Settings.StatusCrossReferenceTableId.HasValue
                                || Entity.Settings.LotPackagingCrossReferenceTableId.HasValue
                                || Entity.Settings.ProductionLineCrossReferenceTableId.HasValue
                                || Entity.Settings.StockListCrossReferenceTableId.HasValue
                                || Entity.Settings.DimensionCrossReferenceTableId.HasValue
                                || Entity.Settings.RecipeTemplateCrossReferenceTableId.HasValue
                                || Entity.Settings.RationTemplateCrossReferenceTableId.HasValue
                                || Entity.Settings.RecipeProjectTemplateCrossReferenceTableId.HasValue
                                || Entity.Settings.RationProjectTemplateCrossReferenceTableId.HasValue
                                || Entity.Settings.RecipeProjectCrossReferenceTableId.HasValue
                                || Entity.Settings.RationProjectCrossReferenceTableId.HasValue
                                || Entity.Settings.RecipePricelistCrossReferenceTableId.HasValue
                                || Entity.Settings.AllergenCrossReferenceTableId.HasValue
                                || Entity.Settings.ClaimCrossReferenceTableId.HasValue
                                || Entity.Settings.DeclarationSetCrossReferenceTableId.HasValue
                                || Entity.Settings.DeclarationMethodCrossReferenceTableId.HasValue
                                || Entity.Settings.DeclarationIngredientCrossReferenceTableId.HasValue
                                || Entity.Settings.DeclarationCategoryCrossReferenceTableId.HasValue
                                || Entity.Settings.OriginCrossReferenceTableId.HasValue
                                || Entity.Settings.ForecastListCrossReferenceTableId.HasValue
                                || Entity.Settings.MultiblendProjectCrossReferenceTableId.HasValue;

        // Each builder assigns ReferenceSettingsFormContext only after it has finished adding
        // fields. Only one of the two runs for a given configuration type name.
        if (isImport)
        {
            await CreateAndSetReferenceSettingsFormContextImport();
        }
        if (isExport)
        {
            await CreateAndSetReferenceSettingsFormContextExport();
        }

        // Outside the wizard, every form field backed by a grid context gets
        // HideLookupEditValueWhenNoPermission set. ReferenceSettingsFormContext is non-null here
        // because one of the two builders above has just run.
        if (!IsOpenedFromWizard)
        {
            foreach (var field in ReferenceSettingsFormContext.FormFields.Where(x => x.GridContext != null))
            {
                field.GridContext.HideLookupEditValueWhenNoPermission = true;
            }

        }
        else
        {
            // In the wizard path the grid flag is left unchanged.
            // ConfigurationHelper.RemoveBlockedListObjects receives the entity and this view model
            // through AsyncHelpers.RunSync instead of being awaited, and OnInitialized returns
            // after that call.
            AsyncHelpers.RunSync(() => ConfigurationHelper.RemoveBlockedListObjects(Entity, this));
        }
    }

    /// <summary>
    /// Import builder. It matches the export builder except for the checkbox label, and here the
    /// tables and expressions are not ordered by description. The flow is: load both lists, add the
    /// checkbox, add the per-kind lookups, attach the entity, then publish the context.
    /// </summary>
    private async Task CreateAndSetReferenceSettingsFormContextImport()
    {
        var ctx = new NorrorelFormContext<Configuration>(this);

        // Only items with HasReadPermission are kept. LINQ Where is deferred, so the filter is
        // applied again each time the resulting sequence is enumerated by a lookup.
        var allRelationTables = (await ApiClient.GetListObjects<ListCrossReferenceTable>())
            .Where(x => x.HasReadPermission);

        var allExpressions = (await ApiClient.GetListObjects<ListExpression>())
            .Where(x => x.HasReadPermission);

        // The checkbox is bound to Settings.OnlyImportExportWithReferences and calls FlagIsDirty
        // when it changes. WithDynamicIsEnabled ties its enabled state to RelationTableSelected,
        // so it can only be changed while some table is chosen.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_OnlyImportWithCrossReferences, x => x.Settings.OnlyImportExportWithReferences, FlagIsDirty)
               .WithDynamicIsEnabled(() => RelationTableSelected);

        // The per-kind lookups are added after the checkbox, so the checkbox is the first field of
        // the form whatever the composed type.
        AddCRTLookups(ctx, allRelationTables, allExpressions);

        // The entity is attached after all fields are in place and the context is published last,
        // so subscribers to the property change see a finished context.
        ctx.Entity = Entity;
        ReferenceSettingsFormContext = ctx;
    }

    /// <summary>
    /// Export builder. It follows the same steps as the import builder but orders both readable
    /// lists by DescriptionOrNoDescription before they reach the lookups, and it uses the export
    /// label for the checkbox.
    /// </summary>
    private async Task CreateAndSetReferenceSettingsFormContextExport()
    {
        var ctx = new NorrorelFormContext<Configuration>(this);

        // OrderBy is deferred like Where, so sorting happens when a lookup enumerates the
        // sequence, not at this line.
        var allRelationTables = (await ApiClient.GetListObjects<ListCrossReferenceTable>())
            .Where(x => x.HasReadPermission)
            .OrderBy(x => x.DescriptionOrNoDescription);

        var allExpressions = (await ApiClient.GetListObjects<ListExpression>())
            .Where(x => x.HasReadPermission)
            .OrderBy(x => x.DescriptionOrNoDescription);

        ctx.AddFieldCheckBox(BestmixToken.UiLabel_OnlyExportWithCrossReferences, x => x.Settings.OnlyImportExportWithReferences, FlagIsDirty)
            .WithDynamicIsEnabled(() => RelationTableSelected);

        AddCRTLookups(ctx, allRelationTables, allExpressions);

        ctx.Entity = Entity;
        ReferenceSettingsFormContext = ctx;
    }

    /// <summary>
    /// Called with the newly chosen table, or with null when a table is cleared or the expression
    /// mode takes over, plus the settings property about to change. Entity still holds the old id,
    /// so each other id counts only if set and not the one changing. Since &amp;&amp; binds tighter
    /// than ||, each line is one such pair. Example: only IngredientCrossReferenceTableId is set
    /// and the user clears it; listObject is null, the ingredient line is excluded by its name,
    /// every other id is null, so the flag becomes false.
    /// </summary>
    private async Task RelationTableChanged(ListObject listObject, string propertyName)
    {
        RelationTableSelected =
              listObject != null
           || Entity.Settings.IngredientPricelistCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.IngredientPricelistCrossReferenceTableId)
           || Entity.Settings.IngredientCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.IngredientCrossReferenceTableId)
           || Entity.Settings.RecipeCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.RecipeCrossReferenceTableId)
           || Entity.Settings.RationCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.RationCrossReferenceTableId)
           || Entity.Settings.ProductMasterCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.ProductMasterCrossReferenceTableId)
           || Entity.Settings.SiteCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.SiteCrossReferenceTableId)
           || Entity.Settings.CustomerCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.CustomerCrossReferenceTableId)
           || Entity.Settings.NutrientCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.NutrientCrossReferenceTableId)
           || Entity.Settings.AnimalTypeCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.AnimalTypeCrossReferenceTableId)
           || Entity.Settings.ReportDefinitionCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.ReportDefinitionCrossReferenceTableId)
           || Entity.Settings.ParameterCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.ParameterCrossReferenceTableId)
           || Entity.Settings.LibraryCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.LibraryCrossReferenceTableId)
           || Entity.Settings.EquationCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.EquationCrossReferenceTableId)
           || Entity.Settings.UnitCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.UnitCrossReferenceTableId)
           || Entity.Settings.CoefficientCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.CoefficientCrossReferenceTableId)
           || Entity.Settings.LookupTableCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.LookupTableCrossReferenceTableId)
           || Entity.Settings.UnitSystemCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.UnitSystemCrossReferenceTableId)
           || Entity.Settings.SampleCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.SampleCrossReferenceTableId)
           || Entity.Settings.DataLanguageCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.DataLanguageCrossReferenceTableId)
           || Entity.Settings.IngredientTemplateCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.IngredientTemplateCrossReferenceTableId)
           || Entity.Settings.CoefficientSetCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.CoefficientSetCrossReferenceTableId)
           || Entity.Settings.LabCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.LabCrossReferenceTableId)
           || Entity.Settings.StatusCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.StatusCrossReferenceTableId)
           || Entity.Settings.LotPackagingCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.LotPackagingCrossReferenceTableId)
           || Entity.Settings.ProductionLineCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.ProductionLineCrossReferenceTableId)
           || Entity.Settings.StockListCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.StockListCrossReferenceTableId)
           || Entity.Settings.DimensionCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.DimensionCrossReferenceTableId)
           || Entity.Settings.RecipeTemplateCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.RecipeTemplateCrossReferenceTableId)
           || Entity.Settings.RationTemplateCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.RationTemplateCrossReferenceTableId)
           || Entity.Settings.RecipeProjectTemplateCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.RecipeProjectTemplateCrossReferenceTableId)
           || Entity.Settings.RationProjectTemplateCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.RationProjectTemplateCrossReferenceTableId)
           || Entity.Settings.RecipeProjectCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.RecipeProjectCrossReferenceTableId)
           || Entity.Settings.RationProjectCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.RationProjectCrossReferenceTableId)
           || Entity.Settings.RecipePricelistCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.RecipePricelistCrossReferenceTableId)
           || Entity.Settings.AllergenCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.AllergenCrossReferenceTableId)
           || Entity.Settings.ClaimCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.ClaimCrossReferenceTableId)
           || Entity.Settings.DeclarationSetCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.DeclarationSetCrossReferenceTableId)
           || Entity.Settings.DeclarationMethodCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.DeclarationMethodCrossReferenceTableId)
           || Entity.Settings.DeclarationIngredientCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.DeclarationIngredientCrossReferenceTableId)
           || Entity.Settings.DeclarationCategoryCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.DeclarationCategoryCrossReferenceTableId)
           || Entity.Settings.OriginCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.OriginCrossReferenceTableId)
           || Entity.Settings.ForecastListCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.ForecastListCrossReferenceTableId)
           || Entity.Settings.MultiblendProjectCrossReferenceTableId != null && propertyName != nameof(Configuration.Settings.MultiblendProjectCrossReferenceTableId);

        // With no table left, the "only with references" option is switched off so a stored true
        // cannot outlive the last table. This happens before the foreign key call, so the entity
        // passed to that call already carries the cleared option.
        if (!RelationTableSelected)
        {
            Entity.Settings.OnlyImportExportWithReferences = false;
        }

        // The foreign key write and the dirty flag follow in every case, including when
        // RelationTableSelected did not change.
        await SetSettingsForeignKey(listObject, propertyName);
    }

    /// <summary>
    /// Expressions do not affect RelationTableSelected, so this only forwards the choice. A null
    /// listObject results in a null id being passed for the expression property.
    /// </summary>
    private async Task ExpressionChanged(ListObject listObject, string propertyName)
    {
        await SetSettingsForeignKey(listObject, propertyName);
    }

    /// <summary>
    /// Does not set IsDirty itself. The enum lookup callback in AddCRTLookup follows it with
    /// RelationTableChanged or ExpressionChanged, and that foreign key call sets the flag.
    /// </summary>
    private void CrossReferenceTypeChanged(string propertyName, string crossRefTypeName)
    {
        SetSettingsEnum(propertyName, crossRefTypeName);
    }

    /// <summary>
    /// Writes the type name for one of the eight kinds that offer both modes. It then raises
    /// notifications for that kind's two visibility properties, so the expression and table lookups
    /// switch visibility in the view. A property name that is not one of the listed cases is
    /// ignored: nothing is written and nothing is notified.
    /// </summary>
    private void SetSettingsEnum(string propertyName, string value)
    {
        switch (propertyName)
        {
            // Each case pairs the settings property named by the caller with its own write and its
            // own two notifications. A kind added to the long overload in GetCRTLookups needs a
            // case here, or its selector will store nothing.
            case nameof(Configuration.Settings.IngredientCrossReferenceTypeName):
                Entity.Settings.IngredientCrossReferenceTypeName = value;
                NotifyOfPropertyChange(() => IngredientCrossReferenceVisible);
                NotifyOfPropertyChange(() => IngredientExpressionVisible);
                break;
            case nameof(Configuration.Settings.NutrientCrossReferenceTypeName):
                Entity.Settings.NutrientCrossReferenceTypeName = value;
                NotifyOfPropertyChange(() => NutrientCrossReferenceVisible);
                NotifyOfPropertyChange(() => NutrientExpressionVisible);
                break;
            case nameof(Configuration.Settings.SiteCrossReferenceTypeName):
                Entity.Settings.SiteCrossReferenceTypeName = value;
                NotifyOfPropertyChange(() => SiteCrossReferenceVisible);
                NotifyOfPropertyChange(() => SiteExpressionVisible);
                break;
            case nameof(Configuration.Settings.RationCrossReferenceTypeName):
                Entity.Settings.RationCrossReferenceTypeName = value;
                NotifyOfPropertyChange(() => RationCrossReferenceVisible);
                NotifyOfPropertyChange(() => RationExpressionVisible);
                break;
            case nameof(Configuration.Settings.RecipeCrossReferenceTypeName):
                Entity.Settings.RecipeCrossReferenceTypeName = value;
                NotifyOfPropertyChange(() => RecipeCrossReferenceVisible);
                NotifyOfPropertyChange(() => RecipeExpressionVisible);
                break;
            case nameof(Configuration.Settings.ProductMasterCrossReferenceTypeName):
                Entity.Settings.ProductMasterCrossReferenceTypeName = value;
                NotifyOfPropertyChange(() => ProductMasterCrossReferenceVisible);
                NotifyOfPropertyChange(() => ProductMasterExpressionVisible);
                break;
            case nameof(Configuration.Settings.AnimalTypeCrossReferenceTypeName):
                Entity.Settings.AnimalTypeCrossReferenceTypeName = value;
                NotifyOfPropertyChange(() => AnimalTypeCrossReferenceVisible);
                NotifyOfPropertyChange(() => AnimalTypeExpressionVisible);
                break;
            case nameof(Configuration.Settings.ParameterCrossReferenceTypeName):
                Entity.Settings.ParameterCrossReferenceTypeName = value;
                NotifyOfPropertyChange(() => ParameterCrossReferenceVisible);
                NotifyOfPropertyChange(() => ParameterExpressionVisible);
                break;
        }
    }

    /// <summary>
    /// Passes the selected id, or null when listObject is null, together with the settings property
    /// name, with Entity as the target. It calls SetConfigurationSettingsBlobForeignKey as a shared
    /// function or as an API function, depending on _useSharedFunctions. The call is awaited before
    /// IsDirty is set, so if it throws, the flag is left as it was.
    /// </summary>
    private async Task SetSettingsForeignKey(ListObject listObject, string propertyName)
    {
        if (_useSharedFunctions)
        {
            // The argument is built the same way in both branches: an int for the id, then a
            // string for the property name, such as "SiteCrossReferenceTableId" as produced by
            // nameof.
            await ExecuteSharedFunction(SharedFunction.SetConfigurationSettingsBlobForeignKey, Entity,                new FunctionArgument().WithInt(listObject?.Id).WithString(propertyName));
        }
        else
        {
            await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity, new FunctionArgument().WithInt(listObject?.Id).WithString(propertyName));
        }

        // Set after either call, even when the selection is unchanged or cleared, so any pick in a
        // lookup counts as an edit.
        IsDirty = true;
    }

    /// <summary>
    /// Change callback for the checkbox. The new value is not used here; it only marks the view
    /// model dirty. A completed task is returned because no asynchronous work is done.
    /// </summary>
    private Task FlagIsDirty(bool arg)
    {
        IsDirty = true;
        return Task.FromResult(true);
    }

    /// <summary>
    /// Maps a token name to a deferred action that adds that kind's fields to ctx; nothing is added
    /// until AddCRTLookups invokes the selected actions. Kinds that also allow expressions use the
    /// long overload (type selector, expression lookup, table lookup), and the rest use the short
    /// overload with one table lookup. Keys must be unique, because the collection initializer and
    /// Add both call Dictionary.Add, which throws on a duplicate key.
    /// </summary>
    private Dictionary<string, Action> GetCRTLookups(NorrorelFormContext<Configuration> ctx, IEnumerable<ListCrossReferenceTable> allRelationTables, IEnumerable<ListExpression> allExpressions)
    {
        // Each entry supplies the table subtype name used to filter tables, the field token, the
        // settings navigation property and the name of the matching id property. The id name is
        // what the change callbacks pass on to SetSettingsForeignKey, so the expression and the
        // name in one entry must refer to the same kind.
        var lookups = new Dictionary<string, Action>
        {
        {
            BestmixToken.Field_Ingredient.Name, () => AddCRTLookup(ctx, allRelationTables, allExpressions
                                                                    , BestmixCrossReferenceTableType.IngredientCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Ingredient
                                                                    , x => x.Settings.IngredientCrossReferenceTable, nameof(Configuration.Settings.IngredientCrossReferenceTableId)
                                                                    , x => x.Settings.IngredientExpression, nameof(Configuration.Settings.IngredientExpressionId)
                                                                    , x => x.Settings.IngredientCrossReferenceTypeName, nameof(Configuration.Settings.IngredientCrossReferenceTypeName)
                                                                    , () => IngredientCrossReferenceVisible
                                                                    , () => IngredientExpressionVisible
                )
        },
        {
            BestmixToken.Field_Site.Name, () => AddCRTLookup(ctx, allRelationTables, allExpressions
                                                                    , BestmixCrossReferenceTableType.SiteCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Site
                                                                    , x => x.Settings.SiteCrossReferenceTable, nameof(Configuration.Settings.SiteCrossReferenceTableId)
                                                                    , x => x.Settings.SiteExpression, nameof(Configuration.Settings.SiteExpressionId)
                                                                    , x => x.Settings.SiteCrossReferenceTypeName, nameof(Configuration.Settings.SiteCrossReferenceTypeName), () => SiteCrossReferenceVisible
                                                                    , () => SiteExpressionVisible
                )
        },
        {
            BestmixToken.Field_Customer.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.CustomerCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Customer
                                                                    , x => x.Settings.CustomerCrossReferenceTable, nameof(Configuration.Settings.CustomerCrossReferenceTableId)
                )
        },
        {
            NorrorelTranslateToken.Field_Language.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.DataLanguageCrossReferenceTable.Name
                                                                    , NorrorelTranslateToken.Field_Language
                                                                    , x => x.Settings.DataLanguageCrossReferenceTable, nameof(Configuration.Settings.DataLanguageCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_ReportDefinition.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.ReportDefinitionCrossReferenceTable.Name
                                                                    , BestmixToken.Field_ReportDefinition
                                                                    , x => x.Settings.ReportDefinitionCrossReferenceTable, nameof(Configuration.Settings.ReportDefinitionCrossReferenceTableId)
                )
        },
        {
            NorrorelTranslateToken.Field_Parameter.Name, () => AddCRTLookup(ctx, allRelationTables, allExpressions
                                                                    , BestmixCrossReferenceTableType.ParameterCrossReferenceTable.Name
                                                                    , NorrorelTranslateToken.Field_Parameter
                                                                    , x => x.Settings.ParameterCrossReferenceTable, nameof(Configuration.Settings.ParameterCrossReferenceTableId)
                                                                    , x => x.Settings.ParameterExpression, nameof(Configuration.Settings.ParameterExpressionId)
                                                                    , x => x.Settings.ParameterCrossReferenceTypeName, nameof(Configuration.Settings.ParameterCrossReferenceTypeName)
                                                                    , () => ParameterCrossReferenceVisible
                                                                    , () => ParameterExpressionVisible
                )
        },
        {
            BestmixToken.Field_Nutrient.Name, () => AddCRTLookup(ctx, allRelationTables, allExpressions
                                                                    , BestmixCrossReferenceTableType.NutrientCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Nutrient
                                                                    , x => x.Settings.NutrientCrossReferenceTable, nameof(Configuration.Settings.NutrientCrossReferenceTableId)
                                                                    , x => x.Settings.NutrientExpression, nameof(Configuration.Settings.NutrientExpressionId)
                                                                    , x => x.Settings.NutrientCrossReferenceTypeName, nameof(Configuration.Settings.NutrientCrossReferenceTypeName)
                                                                    , () => NutrientCrossReferenceVisible
                                                                    , () => NutrientExpressionVisible
                )
        },
        {
            BestmixToken.Field_Library.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.LibraryCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Library
                                                                    , x => x.Settings.LibraryCrossReferenceTable, nameof(Configuration.Settings.LibraryCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_Ration.Name, () => AddCRTLookup(ctx, allRelationTables, allExpressions
                                                                    , BestmixCrossReferenceTableType.RationCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Ration
                                                                    , x => x.Settings.RationCrossReferenceTable, nameof(Configuration.Settings.RationCrossReferenceTableId)
                                                                    , x => x.Settings.RationExpression, nameof(Configuration.Settings.RationExpressionId)
                                                                    , x => x.Settings.RationCrossReferenceTypeName, nameof(Configuration.Settings.RationCrossReferenceTypeName)
                                                                    , () => RationCrossReferenceVisible
                                                                    , () => RationExpressionVisible
                )
        },
        {
            BestmixToken.Field_Recipe.Name, () => AddCRTLookup(ctx, allRelationTables, allExpressions
                                                                    , BestmixCrossReferenceTableType.RecipeCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Recipe
                                                                    , x => x.Settings.RecipeCrossReferenceTable, nameof(Configuration.Settings.RecipeCrossReferenceTableId)
                                                                    , x => x.Settings.RecipeExpression, nameof(Configuration.Settings.RecipeExpressionId)
                                                                    , x => x.Settings.RecipeCrossReferenceTypeName, nameof(Configuration.Settings.RecipeCrossReferenceTypeName)
                                                                    , () => RecipeCrossReferenceVisible
                                                                    , () => RecipeExpressionVisible
                )
        },
        {
            BestmixToken.Field_AnimalType.Name, () => AddCRTLookup(ctx, allRelationTables, allExpressions
                                                                    , BestmixCrossReferenceTableType.AnimalTypeCrossReferenceTable.Name
                                                                    , BestmixToken.Field_AnimalType
                                                                    , x => x.Settings.AnimalTypeCrossReferenceTable, nameof(Configuration.Settings.AnimalTypeCrossReferenceTableId)
                                                                    , x => x.Settings.AnimalTypeExpression, nameof(Configuration.Settings.AnimalTypeExpressionId)
                                                                    , x => x.Settings.AnimalTypeCrossReferenceTypeName, nameof(Configuration.Settings.AnimalTypeCrossReferenceTypeName)
                                                                    , () => AnimalTypeCrossReferenceVisible
                                                                    , () => AnimalTypeExpressionVisible
                )
        },
        {
            BestmixToken.Field_Equation.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.EquationCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Equation
                                                                    , x => x.Settings.EquationCrossReferenceTable, nameof(Configuration.Settings.EquationCrossReferenceTableId)

                )
        },
        {
            BestmixToken.Field_Unit.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.UnitCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Unit
                                                                    , x => x.Settings.UnitCrossReferenceTable, nameof(Configuration.Settings.UnitCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_Coefficient.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.CoefficientCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Coefficient
                                                                    , x => x.Settings.CoefficientCrossReferenceTable, nameof(Configuration.Settings.CoefficientCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_LookupTable.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.LookupTableCrossReferenceTable.Name
                                                                    , BestmixToken.Field_LookupTable
                                                                    , x => x.Settings.LookupTableCrossReferenceTable, nameof(Configuration.Settings.LookupTableCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_UnitSystem.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.UnitSystemCrossReferenceTable.Name
                                                                    , BestmixToken.Field_UnitSystem
                                                                    , x => x.Settings.UnitSystemCrossReferenceTable, nameof(Configuration.Settings.UnitSystemCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_Sample.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.SampleCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Sample
                                                                    , x => x.Settings.SampleCrossReferenceTable, nameof(Configuration.Settings.SampleCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_Lab.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.LabCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Lab
                                                                    , x => x.Settings.LabCrossReferenceTable, nameof(Configuration.Settings.LabCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_CoefficientSet.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.CoefficientSetCrossReferenceTable.Name
                                                                    , BestmixToken.Field_CoefficientSet
                                                                    , x => x.Settings.CoefficientSetCrossReferenceTable, nameof(Configuration.Settings.CoefficientSetCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_Template.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.IngredientTemplateCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Template
                                                                    , x => x.Settings.IngredientTemplateCrossReferenceTable, nameof(Configuration.Settings.IngredientTemplateCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_Product.Name, () => AddCRTLookup(ctx, allRelationTables, allExpressions
                                                                    , BestmixCrossReferenceTableType.ProductMasterCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Product
                                                                    , x => x.Settings.ProductMasterCrossReferenceTable, nameof(Configuration.Settings.ProductMasterCrossReferenceTableId)
                                                                    , x => x.Settings.ProductMasterExpression, nameof(Configuration.Settings.ProductMasterExpressionId)
                                                                    , x => x.Settings.ProductMasterCrossReferenceTypeName, nameof(Configuration.Settings.ProductMasterCrossReferenceTypeName)
                                                                    , () => ProductMasterCrossReferenceVisible
                                                                    , () => ProductMasterExpressionVisible
                )
        },
        {
            BestmixToken.Field_Status.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.StatusCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Status
                                                                    , x => x.Settings.StatusCrossReferenceTable, nameof(Configuration.Settings.StatusCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_Packaging.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.LotPackagingCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Packaging
                                                                    , x => x.Settings.LotPackagingCrossReferenceTable, nameof(Configuration.Settings.LotPackagingCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_ProductionLine.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.ProductionLineCrossReferenceTable.Name
                                                                    , BestmixToken.Field_ProductionLine
                                                                    , x => x.Settings.ProductionLineCrossReferenceTable, nameof(Configuration.Settings.ProductionLineCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_ForecastList.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.ForecastListCrossReferenceTable.Name
                                                                    , BestmixToken.Field_ForecastList
                                                                    , x => x.Settings.ForecastListCrossReferenceTable, nameof(Configuration.Settings.ForecastListCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_StockList.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.StockListCrossReferenceTable.Name
                                                                    , BestmixToken.Field_StockList
                                                                    , x => x.Settings.StockListCrossReferenceTable, nameof(Configuration.Settings.StockListCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_Dimension.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.DimensionCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Dimension
                                                                    , x => x.Settings.DimensionCrossReferenceTable, nameof(Configuration.Settings.DimensionCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_RecipeTemplate.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.RecipeTemplateCrossReferenceTable.Name
                                                                    , BestmixToken.Field_RecipeTemplate
                                                                    , x => x.Settings.RecipeTemplateCrossReferenceTable, nameof(Configuration.Settings.RecipeTemplateCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_RecipeProjectTemplate.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.RecipeProjectTemplateCrossReferenceTable.Name
                                                                    , BestmixToken.Field_RecipeProjectTemplate
                                                                    , x => x.Settings.RecipeProjectTemplateCrossReferenceTable, nameof(Configuration.Settings.RecipeProjectTemplateCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_RationProjectTemplate.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.RationProjectTemplateCrossReferenceTable.Name
                                                                    , BestmixToken.Field_RationProjectTemplate
                                                                    , x => x.Settings.RationProjectTemplateCrossReferenceTable, nameof(Configuration.Settings.RationProjectTemplateCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_RecipeProject.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.RecipeProjectCrossReferenceTable.Name
                                                                    , BestmixToken.Field_RecipeProject
                                                                    , x => x.Settings.RecipeProjectCrossReferenceTable, nameof(Configuration.Settings.RecipeProjectCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_RationTemplate.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.RationTemplateCrossReferenceTable.Name
                                                                    , BestmixToken.Field_RationTemplate
                                                                    , x => x.Settings.RationTemplateCrossReferenceTable, nameof(Configuration.Settings.RationTemplateCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_RationProject.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.RationProjectCrossReferenceTable.Name
                                                                    , BestmixToken.Field_RationProject
                                                                    , x => x.Settings.RationProjectCrossReferenceTable, nameof(Configuration.Settings.RationProjectCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_MultiblendProject.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.MultiblendProjectCrossReferenceTable.Name
                                                                    , BestmixToken.Field_MultiblendProject
                                                                    , x => x.Settings.MultiblendProjectCrossReferenceTable, nameof(Configuration.Settings.MultiblendProjectCrossReferenceTableId)
                )
        },
        {
            BestmixToken.Field_Allergen.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.AllergenCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Allergen
                                                                    , x => x.Settings.AllergenCrossReferenceTable, nameof(Configuration.Settings.AllergenCrossReferenceTableId))
        },
        {
            BestmixToken.Field_Claim.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.ClaimCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Claim
                                                                    , x => x.Settings.ClaimCrossReferenceTable, nameof(Configuration.Settings.ClaimCrossReferenceTableId))
        },
        {
            BestmixToken.Field_DeclarationSet.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.DeclarationSetCrossReferenceTable.Name
                                                                    , BestmixToken.Field_DeclarationSet
                                                                    , x => x.Settings.DeclarationSetCrossReferenceTable, nameof(Configuration.Settings.DeclarationSetCrossReferenceTableId))
        },
        {
            BestmixToken.Field_DeclarationMethod.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.DeclarationMethodCrossReferenceTable.Name
                                                                    , BestmixToken.Field_DeclarationMethod
                                                                    , x => x.Settings.DeclarationMethodCrossReferenceTable, nameof(Configuration.Settings.DeclarationMethodCrossReferenceTableId))
        },
        {
            BestmixToken.Field_DeclarationCategory.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.DeclarationCategoryCrossReferenceTable.Name
                                                                    , BestmixToken.Field_DeclarationCategory
                                                                    , x => x.Settings.DeclarationCategoryCrossReferenceTable, nameof(Configuration.Settings.DeclarationCategoryCrossReferenceTableId))
        },
        {
            BestmixToken.Field_DeclarationIngredient.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.DeclarationIngredientCrossReferenceTable.Name
                                                                    , BestmixToken.Field_DeclarationIngredient
                                                                    , x => x.Settings.DeclarationIngredientCrossReferenceTable, nameof(Configuration.Settings.DeclarationIngredientCrossReferenceTableId))
        },
        {
            BestmixToken.Field_Origin.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.OriginCrossReferenceTable.Name
                                                                    , BestmixToken.Field_Origin
                                                                    , x => x.Settings.OriginCrossReferenceTable, nameof(Configuration.Settings.OriginCrossReferenceTableId))
        },
        };

        // The pricelist kinds are in the dictionary only when ShowPrices is true. Token lists such
        // as FormulaTokens still name them; AddCRTLookups then finds no entry and shows no
        // pricelist field, without error.
        if (ShowPrices)
        {
            // Both pricelist kinds use the short overload, so they only ever offer a table, never
            // an expression.
            lookups.Add(BestmixToken.Field_IngredientPricelist.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.IngredientPricelistCrossReferenceTable.Name
                                                                    , BestmixToken.Field_IngredientPricelist
                                                                    , x => x.Settings.IngredientPricelistCrossReferenceTable, nameof(Configuration.Settings.IngredientPricelistCrossReferenceTableId)));
            lookups.Add(BestmixToken.Field_RecipePricelist.Name, () => AddCRTLookup(ctx, allRelationTables
                                                                    , BestmixCrossReferenceTableType.RecipePricelistCrossReferenceTable.Name
                                                                    , BestmixToken.Field_RecipePricelist
                                                                    , x => x.Settings.RecipePricelistCrossReferenceTable, nameof(Configuration.Settings.RecipePricelistCrossReferenceTableId)));
        }

        return lookups;
    }

    /// <summary>
    /// Offers only the tables whose DomainSubTypeName equals crossTableName, so each lookup lists
    /// tables of its own kind. Its change callback goes through RelationTableChanged with the fixed
    /// id property name, which keeps RelationTableSelected current.
    /// </summary>
    private void AddCRTLookup(NorrorelFormContext<Configuration> ctx, IEnumerable<ListCrossReferenceTable> allRelationTables,
        string crossTableName,
        NorrorelTranslateToken fieldToken,
        Expression<Func<Configuration, ListCrossReferenceTable>> foreignKey,
        string propertyName)
    {
        var crossFilter = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, crossTableName);

        ctx.AddFieldForeignKeyLookup(null, this, fieldToken, foreignKey, allRelationTables, crossFilter, null, o => RelationTableChanged(o, propertyName));
    }

    /// <summary>
    /// Adds three fields in this order: a selector over the default cross reference types bound to
    /// the type name, then an indented expression lookup, then an indented table lookup. The
    /// expression lookup shows only while expressionIsVisible is true and the table lookup only
    /// while crossReferenceIsVisible is true, so the selector decides which one is visible.
    /// </summary>
    private void AddCRTLookup(NorrorelFormContext<Configuration> ctx,
        IEnumerable<ListCrossReferenceTable> allRelationTables, IEnumerable<ListExpression> allExpressions, string crossTableName,
        NorrorelTranslateToken fieldToken,
        Expression<Func<Configuration, ListCrossReferenceTable>> crossRefFK, string crossReferencePropName,
        Expression<Func<Configuration, ListExpression>> expressionFK, string expressionPropName,
        Expression<Func<Configuration, string>> optionFK, string crossRefTypePropertyName,
        Expression<Func<bool>> crossReferenceIsVisible,
        Expression<Func<bool>> expressionIsVisible)
    {
        // The selector's callback runs after a new type is picked: it stores the type name and
        // updates visibility first, then clears the selection of the mode that was left.
        ctx.AddFieldEnumLookup(fieldToken, optionFK, BestmixCrossReferenceType.GetDefaultTypes(),
            async crossRefTypeName =>
            {
                CrossReferenceTypeChanged(crossRefTypePropertyName, crossRefTypeName);

                // Choosing any type other than the table mode clears the table id, which also
                // recomputes RelationTableSelected; choosing the table mode clears the expression
                // id. Example: switching Nutrient from table to expression calls
                // RelationTableChanged(null, "NutrientCrossReferenceTableId"). If Nutrient held
                // the only table, the checkbox becomes disabled and its option is reset.
                if (crossRefTypeName != BestmixCrossReferenceType.CrossReferenceTable.Name)
                {
                    await RelationTableChanged(null, crossReferencePropName);
                }
                else
                {
                    await ExpressionChanged(null, expressionPropName);
                }
            }, Norrorel.Framework.Enums.DisplayWidth.Auto);
        // The expression lookup gets no filter, so every readable expression is offered for every
        // kind. Its changes go through ExpressionChanged and do not touch RelationTableSelected.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixCrossReferenceType.Expression.TranslateToken, expressionFK, allExpressions, null, null
                , o => ExpressionChanged(o, expressionPropName)
            ).WithIndentation(25)
            .WithDynamicIsVisible(expressionIsVisible);

        // Uses the same subtype filter as the short overload, so a kind's table lookup lists only
        // tables of that kind.
        var crossFilter = new NorrorelFilter<ListCrossReferenceTable>(x => x.DomainSubTypeName, crossTableName);
        ctx.AddFieldForeignKeyLookup(null, this, BestmixCrossReferenceType.CrossReferenceTable.TranslateToken, crossRefFK,
                allRelationTables, crossFilter, null, o => RelationTableChanged(o, crossReferencePropName)
            ).WithIndentation(25)
            .WithDynamicIsVisible(crossReferenceIsVisible);
    }

    /// <summary>
    /// Keeps the dictionary entries whose key is in the token list for the composed type and sorts
    /// them by the translated text of the token from BestmixToken.GetByName. It then runs each
    /// action in that order, so the field groups appear alphabetically in the user's language.
    /// Because the dictionary is filtered rather than the token list, a token without an entry is
    /// skipped and a token listed twice still adds its fields once.
    /// </summary>
    private void AddCRTLookups(NorrorelFormContext<Configuration> ctx, IEnumerable<ListCrossReferenceTable> allRelationTables, IEnumerable<ListExpression> allExpressions)
    {
        var tokenLookupDictionary = GetCRTLookups(ctx, allRelationTables, allExpressions);

        // GetTokens throws NotImplementedException for a composed type it does not map. The
        // exception propagates out of the form builder and OnInitialized, so no form context is
        // published.
        var tokens = GetTokens();

        // ToList materializes the ordered actions so that List.ForEach can run them; the order of
        // the token list itself has no effect on the field order.
        tokenLookupDictionary.Where(x => tokens.Contains(x.Key))
            .OrderBy(x => BestmixToken.GetByName(x.Key).TokenTranslatedValue).Select(x => x.Value).ToList()
            .ForEach(x => x());
    }

    /// <summary>
    /// Picks the list of kinds to show from the configuration's composed type. The checks run from
    /// top to bottom and the first match wins. Several composed types share a list; for example,
    /// ImportEquations and ExportEquations both get EquationTokens, while FormulaTokens further
    /// distinguishes its four export types itself.
    /// </summary>
    private List<string> GetTokens()
    {
        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportIngredientPrices.Name)
        {
            return IngredientPriceListTokens();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportReportDefinitions.Name
            || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportReportDefinitions.Name)
        {
            return ReportDefinitionTokens();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportEquations.Name
            || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportEquations.Name)
        {
            return EquationTokens();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportSamples.Name)
        {
            return SampleTokens();
        }

        // Ingredient imports and exports get the same list; unlike the formula and production
        // order lists, it has no direction-specific additions.
        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportIngredients.Name
            || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredients.Name)
        {
            return IngredientTokens();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportLots.Name)
        {
            return LotTokens();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportProductionOrders.Name
            || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportProductionOrders.Name)
        {
            return ProductionOrderTokens();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRationProjects.Name
            || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRations.Name
            || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipeProjects.Name
            || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipes.Name)
        {
            return FormulaTokens();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRationTemplates.Name
            || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportRationTemplates.Name)
        {
            return FormulaTemplateTokens();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportStockLists.Name)
        {
            return StockListTokens();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportForecastLists.Name)
        {
            return ForecastListTokens();
        }

        // ExportCoefficientSets and ImportCoefficientSets are tested in separate branches but
        // return the same list.
        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportCoefficientSets.Name)
        {
            return CoefficientSetsTokens();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportCoefficientSets.Name)
        {
            return CoefficientSetsTokens();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportCompendiumRules.Name
            || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportCompendiumRules.Name)
        {
            return CompendiumRulesTokens();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportRecipes.Name)
        {
            return RecipeTokens();
        }

        // ExportTranslations gets an empty list, so its form holds only the checkbox, which is
        // enabled only if some table id is already stored.
        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportTranslations.Name)
        {
            return new List<string>();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportMultiblendProjects.Name)
        {
            return MultiblendTokens();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipePrices.Name)
        {
            return RecipePriceListTokens();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportProducts.Name)
        {
            return ProductTokens();
        }

        // ExportIngredientPrices reuses the list returned for ImportIngredientPrices at the top of
        // this method.
        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportIngredientPrices.Name)
        {
            return IngredientPriceListTokens();
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportContracts.Name
            || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportContracts.Name)
        {
            return ContractTokens();
        }

        // Any composed type not matched above throws here, so a new composed type needs a branch
        // in this method before its form can be built.
        throw new NotImplementedException();
    }


    /// <summary>
    /// Names RecipePricelist, which only has a dictionary entry when ShowPrices is true; without it
    /// this form offers Customer, Language, Product, Site and Unit.
    /// </summary>
    private List<string> RecipePriceListTokens()
    {
        return new List<string>()
        {
            BestmixToken.Field_Customer.Name, NorrorelTranslateToken.Field_Language.Name, BestmixToken.Field_Product.Name,
            BestmixToken.Field_RecipePricelist.Name, BestmixToken.Field_Site.Name, BestmixToken.Field_Unit.Name,
        };
    }


    /// <summary>
    /// Without ShowPrices, the IngredientPricelist entry is missing from the dictionary, so only
    /// the Ingredient, Site, Customer and Language lookups appear.
    /// </summary>
    private List<string> IngredientPriceListTokens()
    {
        return new List<string>()
        {
            BestmixToken.Field_IngredientPricelist.Name, BestmixToken.Field_Ingredient.Name, BestmixToken.Field_Site.Name, BestmixToken.Field_Customer.Name,
            NorrorelTranslateToken.Field_Language.Name
        };
    }

    /// <summary>
    /// Shared by contract imports and exports. The base list is fixed, and Status is appended only
    /// when statuses are enabled.
    /// </summary>
    private List<string> ContractTokens()
    {
        var tokens = new List<string>()
        {
            BestmixToken.Field_Ingredient.Name,
            NorrorelTranslateToken.Field_Language.Name,
            BestmixToken.Field_Nutrient.Name,
            BestmixToken.Field_Unit.Name,
        };

        // Status is added only when the UseStatuses application setting is on, so without it no
        // status table can be chosen for contracts.
        if (_appSettings.UseStatuses)
        {
            tokens.Add(BestmixToken.Field_Status.Name);
        }

        return tokens;
    }


    /// <summary>
    /// Fixed list for report definition imports and exports, with no setting- or feature-dependent
    /// additions.
    /// </summary>
    private List<string> ReportDefinitionTokens()
    {
        return new List<string>()
        {
            BestmixToken.Field_ReportDefinition.Name, NorrorelTranslateToken.Field_Parameter.Name, BestmixToken.Field_Nutrient.Name, BestmixToken.Field_Library.Name,
            NorrorelTranslateToken.Field_Language.Name
        };
    }

    /// <summary>
    /// Base list shared by the four formula export types, extended below according to the exact
    /// type. Example: ExportRecipeProjects gets the base list plus RecipeTemplate, RecipeProject
    /// and RecipeProjectTemplate; ExportRations gets the base list plus Ration and RationTemplate.
    /// Recipe is always in the base list, even for ration exports.
    /// </summary>
    private List<string> FormulaTokens()
    {
        var tokens = new List<string>()
        {
            BestmixToken.Field_Recipe.Name,
            BestmixToken.Field_Customer.Name, BestmixToken.Field_Site.Name, BestmixToken.Field_AnimalType.Name, BestmixToken.Field_IngredientPricelist.Name,
            BestmixToken.Field_Ingredient.Name, BestmixToken.Field_Nutrient.Name, NorrorelTranslateToken.Field_Language.Name, NorrorelTranslateToken.Field_Parameter.Name, BestmixToken.Field_Unit.Name,
        };

        // The dimension lookup needs both the UseDimensions setting and the Dimension feature
        // permission; either one alone is not enough.
        if (_appSettings.UseDimensions && Permissions.HasFeature(BestmixFeature.Dimension))
        {
            tokens.Add(BestmixToken.Field_Dimension.Name);
        }

        // Recipe exports and recipe project exports both get the recipe template lookup.
        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipes.Name
            || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipeProjects.Name)
        {
            tokens.Add(BestmixToken.Field_RecipeTemplate.Name);
        }

        // Only recipe project exports add the project and project template lookups, on top of the
        // recipe template added above.
        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRecipeProjects.Name)
        {
            tokens.Add(BestmixToken.Field_RecipeProject.Name);
            tokens.Add(BestmixToken.Field_RecipeProjectTemplate.Name);
        }

        // Ration exports and ration project exports both get the ration and ration template
        // lookups.
        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRations.Name
            || Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRationProjects.Name)
        {
            tokens.Add(BestmixToken.Field_Ration.Name);
            tokens.Add(BestmixToken.Field_RationTemplate.Name);
        }

        // Only ration project exports add the ration project and ration project template lookups.
        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportRationProjects.Name)
        {
            tokens.Add(BestmixToken.Field_RationProject.Name);
            tokens.Add(BestmixToken.Field_RationProjectTemplate.Name);
        }

        return tokens;
    }

    /// <summary>
    /// Used for both ration template imports and exports; it includes Equation and
    /// ReportDefinition, which the formula exports do not offer.
    /// </summary>
    private List<string> FormulaTemplateTokens()
    {
        return new List<string>()
        {
            BestmixToken.Field_AnimalType.Name, BestmixToken.Field_Equation.Name, BestmixToken.Field_IngredientPricelist.Name, BestmixToken.Field_Nutrient.Name,
            NorrorelTranslateToken.Field_Parameter.Name, NorrorelTranslateToken.Field_Language.Name, BestmixToken.Field_RationTemplate.Name, BestmixToken.Field_ReportDefinition.Name,
            BestmixToken.Field_Unit.Name,
        };
    }

    /// <summary>
    /// Equation imports and exports; it is the only list with LookupTable and UnitSystem, and it
    /// names RecipePricelist, which needs ShowPrices.
    /// </summary>
    private List<string> EquationTokens()
    {
        return new List<string>()
        {
            BestmixToken.Field_Equation.Name, NorrorelTranslateToken.Field_Parameter.Name, BestmixToken.Field_Unit.Name, BestmixToken.Field_Nutrient.Name,
            BestmixToken.Field_Coefficient.Name, BestmixToken.Field_LookupTable.Name, BestmixToken.Field_UnitSystem.Name, NorrorelTranslateToken.Field_Language.Name,
            BestmixToken.Field_ProductionLine.Name, BestmixToken.Field_RecipePricelist.Name
        };
    }

    /// <summary>
    /// Sample imports only; Sample and Lab appear in no other list.
    /// </summary>
    private List<string> SampleTokens()
    {
        return new List<string>()
        {
            BestmixToken.Field_Sample.Name, BestmixToken.Field_Ingredient.Name, BestmixToken.Field_Customer.Name, BestmixToken.Field_Nutrient.Name,
            BestmixToken.Field_Unit.Name, BestmixToken.Field_Lab.Name, NorrorelTranslateToken.Field_Language.Name
        };
    }

    /// <summary>
    /// Ingredient imports and exports. This list holds the allergen, claim, origin and declaration
    /// kinds, and it is the only one that offers the ingredient template lookup through
    /// Field_Template.
    /// </summary>
    private List<string> IngredientTokens()
    {
        return new List<string>()
        {
            BestmixToken.Field_Ingredient.Name, BestmixToken.Field_Customer.Name, BestmixToken.Field_Nutrient.Name, NorrorelTranslateToken.Field_Parameter.Name, BestmixToken.Field_Unit.Name,
            BestmixToken.Field_CoefficientSet.Name, NorrorelTranslateToken.Field_Language.Name, BestmixToken.Field_Equation.Name, BestmixToken.Field_Template.Name, BestmixToken.Field_Site.Name,
            BestmixToken.Field_Allergen.Name, BestmixToken.Field_Claim.Name, BestmixToken.Field_DeclarationSet.Name, BestmixToken.Field_DeclarationMethod.Name, BestmixToken.Field_DeclarationCategory.Name,
            BestmixToken.Field_DeclarationIngredient.Name, BestmixToken.Field_Library.Name, BestmixToken.Field_Origin.Name
        };
    }

    /// <summary>
    /// Lot imports; Packaging is offered here, and Status again depends on UseStatuses.
    /// </summary>
    private List<string> LotTokens()
    {
        var tokens = new List<string>()
        {
            BestmixToken.Field_Nutrient.Name, BestmixToken.Field_Unit.Name, BestmixToken.Field_Ingredient.Name, BestmixToken.Field_Product.Name,
            BestmixToken.Field_Site.Name, BestmixToken.Field_Packaging.Name, NorrorelTranslateToken.Field_Language.Name
        };

        // Same UseStatuses check as in ContractTokens.
        if (_appSettings.UseStatuses)
        {
            tokens.Add(BestmixToken.Field_Status.Name);
        }

        return tokens;
    }

    /// <summary>
    /// Base list for production order imports; exports extend it below.
    /// </summary>
    private List<string> ProductionOrderTokens()
    {
        var tokens = new List<string>()
        {
            BestmixToken.Field_Product.Name, BestmixToken.Field_Site.Name, BestmixToken.Field_IngredientPricelist.Name, BestmixToken.Field_ProductionLine.Name,
            NorrorelTranslateToken.Field_Parameter.Name, NorrorelTranslateToken.Field_Language.Name
        };

        // Exports add Nutrient, Unit, Ingredient, Status and Packaging. Status is added here
        // whatever the UseStatuses setting.
        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ExportProductionOrders.Name)
        {
            tokens.AddRange(new []
            {
                BestmixToken.Field_Nutrient.Name, BestmixToken.Field_Unit.Name, BestmixToken.Field_Ingredient.Name, BestmixToken.Field_Status.Name, BestmixToken.Field_Packaging.Name,
            });
        }

        return tokens;
    }

    /// <summary>
    /// Fixed list for stock list imports, including the StockList kind itself.
    /// </summary>
    private List<string> StockListTokens()
    {
        return new List<string>()
        {
            BestmixToken.Field_Customer.Name, BestmixToken.Field_Ingredient.Name, NorrorelTranslateToken.Field_Language.Name, BestmixToken.Field_StockList.Name,
            BestmixToken.Field_Site.Name
        };
    }

    /// <summary>
    /// Forecast list imports; the ration lookup is optional and is added before the three fixed
    /// kinds.
    /// </summary>
    private List<string> ForecastListTokens()
    {
        var tokens = new List<string>()
        {
            BestmixToken.Field_Customer.Name, BestmixToken.Field_ForecastList.Name, NorrorelTranslateToken.Field_Language.Name
        };

        // The ration lookup appears only when the Feed feature permission is present.
        if (Permissions.HasFeature(BestmixFeature.Feed))
        {
            tokens.Add(BestmixToken.Field_Ration.Name);
        }

        // These three are added after the optional ration. Their position in the list does not
        // matter, because AddCRTLookups sorts by translated label.
        tokens.Add(BestmixToken.Field_Recipe.Name);
        tokens.Add(BestmixToken.Field_Site.Name);
        tokens.Add(BestmixToken.Field_Unit.Name);

        return tokens;
    }

    /// <summary>
    /// Used for both coefficient set imports and exports, as GetTokens shows.
    /// </summary>
    private List<string> CoefficientSetsTokens()
    {
        return new List<string>()
        {
            BestmixToken.Field_Coefficient.Name, BestmixToken.Field_CoefficientSet.Name, NorrorelTranslateToken.Field_Language.Name, BestmixToken.Field_Unit.Name
        };
    }

    /// <summary>
    /// Shared by compendium rule imports and exports.
    /// </summary>
    private List<string> CompendiumRulesTokens()
    {
        return new List<string>()
        {
            NorrorelTranslateToken.Field_Language.Name, BestmixToken.Field_Library.Name, BestmixToken.Field_Nutrient.Name, NorrorelTranslateToken.Field_Parameter.Name,  BestmixToken.Field_Unit.Name
        };
    }

    /// <summary>
    /// Recipe imports include Dimension without the setting and feature checks that FormulaTokens
    /// applies. IngredientPricelist shows only with ShowPrices.
    /// </summary>
    private List<string> RecipeTokens()
    {
        return new List<string>()
        {
            BestmixToken.Field_AnimalType.Name, BestmixToken.Field_Customer.Name, BestmixToken.Field_Dimension.Name, BestmixToken.Field_Ingredient.Name, BestmixToken.Field_IngredientPricelist.Name,
            NorrorelTranslateToken.Field_Language.Name, BestmixToken.Field_Nutrient.Name, NorrorelTranslateToken.Field_Parameter.Name, BestmixToken.Field_Recipe.Name,
            BestmixToken.Field_Site.Name, BestmixToken.Field_RecipeTemplate.Name, BestmixToken.Field_Unit.Name,
        };
    }

    /// <summary>
    /// Product imports; like RecipeTokens, Dimension is listed without checks, and Product is added
    /// to the recipe-style kinds.
    /// </summary>
    private List<string> ProductTokens()
    {
        return new List<string>()
        {
            BestmixToken.Field_AnimalType.Name, BestmixToken.Field_Customer.Name, BestmixToken.Field_Dimension.Name, BestmixToken.Field_Ingredient.Name, BestmixToken.Field_IngredientPricelist.Name,
            NorrorelTranslateToken.Field_Language.Name, BestmixToken.Field_Nutrient.Name, NorrorelTranslateToken.Field_Parameter.Name, BestmixToken.Field_Product.Name, BestmixToken.Field_Recipe.Name,
            BestmixToken.Field_Site.Name, BestmixToken.Field_Unit.Name,
        };
    }

    /// <summary>
    /// Multiblend project exports; the only list naming MultiblendProject, and it also offers
    /// RecipeProjectTemplate and RecipeTemplate.
    /// </summary>
    private List<string> MultiblendTokens()
    {
        return new List<string>()
        {
            BestmixToken.Field_AnimalType.Name, BestmixToken.Field_Customer.Name, BestmixToken.Field_Dimension.Name, BestmixToken.Field_Ingredient.Name, BestmixToken.Field_IngredientPricelist.Name,
            NorrorelTranslateToken.Field_Language.Name, BestmixToken.Field_MultiblendProject.Name, BestmixToken.Field_RecipeProjectTemplate.Name, BestmixToken.Field_Nutrient.Name, BestmixToken.Field_Product.Name, BestmixToken.Field_Recipe.Name,
            BestmixToken.Field_RecipeTemplate.Name, BestmixToken.Field_Site.Name, BestmixToken.Field_Unit.Name,
        };
    }
}
}

using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Packaging;
using Bestmix.Domain.TranslateTokens;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

/// <summary>
/// Packaging material data migration item.
/// </summary>
public class PackagingMaterialDataMigrationItem
    : DataMigrationItem<PackagingMaterial>
{
    /// <summary>
    /// Gets or sets the packaging material template identifier.
    /// </summary>
    /// <value>
    /// The packaging material template identifier.
    /// </value>
    [RequiredField]
    public int? PackagingMaterialTemplateId { get; set; }

    /// <summary>
    /// Gets or sets the measure identifier.
    /// </summary>
    /// <value>
    /// The measure identifier.
    /// </value>
    [RequiredField]
    public int? MeasureId { get; set; }

    /// <summary>
    /// Gets or sets the weight.
    /// </summary>
    /// <value>
    /// The weight.
    /// </value>
    [RequiredField]
    public double? Weight { get; set; }

    /// <summary>
    /// Gets or sets the unit identifier.
    /// </summary>
    /// <value>
    /// The unit identifier.
    /// </value>
    [RequiredField]
    public int? UnitId { get; set; }

    /// <summary>
    /// Creates the import options context.
    /// </summary>
    /// <param name="viewModel">The view model.</param>
    /// <param name="migrationType">Type of the migration.</param>
    /// <returns></returns>
    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var ctx = new NorrorelFormContext<PackagingMaterialDataMigrationItem>()
            {
                Entity = this
            };

        // Templates are loaded without a filter, so every template on the server can be chosen.
        IList<ListPackagingMaterialTemplate> listPackagingMaterialTemplates = await viewModel.ApiClient.GetListObjects<ListPackagingMaterialTemplate>();
        var lookupPackagingtemplate = viewModel.GridContextBuilder
            .CreateLookupEditContext(listPackagingMaterialTemplates)
            .WithLookupValueMember(x => x.Id);

        // The lambda passed to the framework returns the nullable value; the null-forgiving
        // operator only quiets the compiler and does not check anything.
        ctx.AddFieldLookupedit(
            BestmixDomainType.PackagingMaterialTemplate.TranslateToken!, 
            x => x.PackagingMaterialTemplateId!, 
            lookupPackagingtemplate,
            DisplayWidth.Double,
            async (ids) => PackagingMaterialTemplateId = ids);

        var listMeasures = await viewModel.ApiClient.GetListObjects<ListMeasure>();
        var lookupMeasure = viewModel.GridContextBuilder
               .CreateLookupEditContext(listMeasures)
               .WithLookupValueMember(x => x.Id);

        ctx.AddFieldLookupedit(
            BestmixDomainType.Measure.TranslateToken!,
            x => x.MeasureId!,
            lookupMeasure,
            DisplayWidth.Double,
            async (ids) => MeasureId = ids);

        // Weight has no unit on its own; it is read together with the unit picked in the weight
        // unit field below.
        ctx.AddFieldNumeric(BestmixToken.Field_Weight, x => x.Weight!, DisplayWidth.Double);

        // Load units from the server
        var weightUnits = await viewModel.ApiClient.GetListObjects<ListUnit>();
        var weightUnitCtx = viewModel.GridContextBuilder
            .CreateLookupEditContext(weightUnits)
            .WithLookupValueMember(x => x.Id);

        // Only units whose subtype is the weight unit type are offered, so UnitId always refers to
        // a weight unit.
        weightUnitCtx.FixedFilter = new NorrorelFilter<ListUnit>(
            x => x.DomainSubTypeName,
            BestmixUnitType.WeightUnit.Name);

        ctx.AddFieldLookupedit(
            BestmixToken.Field_WeightUnit,
            x => x.UnitId!,
            weightUnitCtx,
            DisplayWidth.Double,
            async (id) => UnitId = id);

        return ctx;
    }

    /// <summary>
    /// Creates the data migrator.
    /// </summary>
    /// <param name="viewModelFacade">The view model facade.</param>
    /// <returns></returns>
    protected override IDataMigrator<PackagingMaterial> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        => new BX3PackagingMaterialDataMigrator(viewModelFacade);

    /// <summary>
    /// Creates the data migration options.
    /// </summary>
    /// <param name="viewModelFacade">The view model facade.</param>
    /// <returns></returns>
    protected override IDataMigrationOptions<PackagingMaterial> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        // Built directly instead of calling the base method, so only RunInParallel is copied and
        // no import folder is set.
        return new DataMigrationOptions<PackagingMaterial>
        {
            RunInParallel = RunInParallel,
            Ids = [PackagingMaterialTemplateId, MeasureId, UnitId],
            Values = [Weight]
        };
    }
}

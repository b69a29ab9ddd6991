/*
 * Gathers equation import settings on a form and packs them into positional option lists for the
 * BX3 equation migrator. The form covers an ingredient equation folder, a data language, a unit
 * system, an ingredient parameter prefix and a double conversion switch. Prefix properties read
 * and write through to the settings object passed to the constructor, while the folder, language
 * and unit ids live on this item. Building the form resets DataLanguageId and UnitSystemId to the
 * working data set's values, so options should be created after the form has been edited. Only the
 * BX3 migration type yields a migrator.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems
{
    public class EquationDataMigrationItem : DataMigrationItem<Equation>
    {
        public GeneralDataMigrationSettings ImportSettings { get; }

        [RequiredField]
        public int? IngredientEquationFolderId { get; set; }

        [RequiredField]
        public int? RecipeEquationFolderId { get; set; }

        [RequiredField]
        public int? RationEquationFolderId { get; set; }

        [RequiredField]
        public int? RationProjectEquationFolderId { get; set; }


        [MaxLength(4)]
        public string PrefixIngredientEquation
        {
            get { return ImportSettings.PrefixIngredientEquation; }
            set { ImportSettings.PrefixIngredientEquation = value; }
        }


        [MaxLength(4)]
        public string PrefixRecipeAnalysisEquation
        {
            get { return ImportSettings.PrefixRecipeAnalysisEquation; }
            set { ImportSettings.PrefixRecipeAnalysisEquation = value; }
        }

        [MaxLength(4)]
        public string PrefixRecipeConstraintsEquation
        {
            get { return ImportSettings.PrefixRecipeConstraintsEquation; }
            set { ImportSettings.PrefixRecipeConstraintsEquation = value; }
        }

        [MaxLength(4)]
        public string PrefixRationEquation
        {
            get { return ImportSettings.PrefixRationEquation; }
            set { ImportSettings.PrefixRationEquation = value; }
        }

        [MaxLength(4)]
        public string PrefixRationProjectEquation
        {
            get { return ImportSettings.PrefixRationProjectEquation; }
            set { ImportSettings.PrefixRationProjectEquation = value; }
        }

        [MaxLength(4)]
        public string PrefixIngredientParameter
        {
            get { return ImportSettings.PrefixIngredientParameter; }
            set { ImportSettings.PrefixIngredientParameter = value; }
        }

        [RequiredField]
        public int? DataLanguageId { get; set; }

        [RequiredField]
        public int? UnitSystemId { get; set; }

        /// <summary>
        /// Bound to a check box, and passed to the migrator as the only entry of Switches.
        /// </summary>
        [RequiredField]
        public bool UseCDbl { get; set; }


        public EquationDataMigrationItem(GeneralDataMigrationSettings importSettings)
        {
            ImportSettings = importSettings;
            // Cleared in the constructor, so it is off for every equation item before any form is
            // built.
            RunInParallel = false;
        }

        public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            NorrorelFormContext<EquationDataMigrationItem> context = new NorrorelFormContext<EquationDataMigrationItem>()
            {
                Entity = this,
            };

            // Folders are loaded in full and narrowed by the fixed filter to those whose
            // DomainTypeName is Equation; only the ingredient equation folder gets a field.
            var equationFolders = await viewModel.ApiClient.GetListObjects<ListFolder>();
            var equationFolderSelector = viewModel.GridContextBuilder.CreateTreeContext<ListFolder>(equationFolders,
                null, null, true)
            .WithLookupValueMember(x => x.Id);
            equationFolderSelector.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.IsEqual, typeof(Equation).Name);
            context.AddFieldLookupedit(BestmixToken.UiLabel_Folder_IngredientEquation, x => x.IngredientEquationFolderId, equationFolderSelector, DisplayWidth.x300, id =>
            {
                IngredientEquationFolderId = id;
                return Task.FromResult(IngredientEquationFolderId);
            }
            );



            // Settings
            WorkingDataSet settings = new WorkingDataSet(viewModel.ClientContext);
            // Defaults come from the client's working data set and overwrite any earlier choice
            // each time the form is built.
            DataLanguageId = settings.DataLanguageId;
            UnitSystemId = settings.UnitSystemId;

            var dataLanguages = await viewModel.ApiClient.GetListObjects<ListDataLanguage>();
            var dataLanguageSelector = viewModel.GridContextBuilder.CreateLookupEditContext<ListDataLanguage>(
                   dataLanguages)
                .WithLookupValueMember(x => x.Id);
            // Required and shown without a clear button, so once a default is set the user can
            // switch the language but cannot clear it from the field.
            context.AddFieldLookupedit(BestmixToken.Field_DataLanguage, x => x.DataLanguageId, dataLanguageSelector, DisplayWidth.x300, x =>
            {
                DataLanguageId = x;
                return Task.FromResult(DataLanguageId);
            }
            ).WithIsRequired(true)
            .WithHideClear(true);


            var unitSystems = await viewModel.ApiClient.GetListObjects<ListUnitSystem>();
            var unitSystemSelector = viewModel.GridContextBuilder.CreateLookupEditContext<ListUnitSystem>(
                   unitSystems)
                .WithLookupValueMember(x => x.Id);
            context.AddFieldLookupedit(BestmixToken.Field_UnitSystem, x => x.UnitSystemId, unitSystemSelector, DisplayWidth.x300, x =>
            {
                UnitSystemId = x;
                return Task.FromResult(UnitSystemId);
            }
            ).WithIsRequired(true)
            .WithHideClear(true);

            context.AddFieldText(BestmixToken.UiLabel_PrefixIngredientParameter, x => x.PrefixIngredientParameter);
            // The check box edits UseCDbl directly through the bound expression; no callback is
            // given.
            context.AddFieldCheckBox(BestmixToken.UiLabel_DataMigration_UseDoubleConversion, x => x.UseCDbl);


            return context;
        }

        protected override IDataMigrator<Equation> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            // Types are compared by Name; any type other than MigrationFromBX3 throws
            // NotImplementedException, so this item cannot run for other types.
            if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
            {
                return new BX3EquationDataMigrator(viewModelFacade);
            }
            throw new System.NotImplementedException("Migration type is not yet implemented");
        }

      
        protected override IDataMigrationOptions<Equation> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
        {
            IDataMigrationOptions<Equation> options = base.CreateDataMigrationOptions(viewModelFacade);

            // The folder id and both list ids are cast from int?, so each must hold a value or the
            // cast throws InvalidOperationException.
            options.ImportFolder = new Folder() { Id = (int)IngredientEquationFolderId };
            // Order carries meaning: index 0 is the data language id and index 1 the unit system
            // id. For example, language 3 and unit system 7 give [3, 7].
            options.Ids = new List<int?>() { (int)DataLanguageId, (int)UnitSystemId };
            // Only the ingredient parameter prefix is passed; it is the sole entry of Prefixes.
            options.Prefixes = new List<string>() { PrefixIngredientParameter };
            options.Switches = new List<bool>() { UseCDbl };

            return options;
        }
    }
}

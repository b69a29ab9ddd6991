/*
 * Runs the wizard page that picks which kinds of a source customer's related data to copy, then
 * copies them on the server while showing progress. OnInitialized fills
 * CopyContext.SelectionValues with one numbered row per related type allowed by the user's
 * features, links the rows as parents and children, and shows a checkbox grid over that list.
 * OnFinish checks the recipe/product rule and read rights for each selected type, then ExecuteCopy
 * appends a final step, swaps in a progress grid that shows only selected rows, and calls the copy
 * function in rounds until the server reports it is finished. SelectionValues is the shared state
 * read by both grids, the checks and the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.Dtos.Customers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Customers
{
    public class SelectCustomerRelationsViewModel : WizardPageViewModelBase, IWizardFinisher
    {
        /// <summary>
        /// The setter also raises a change for FinishButtonText, because that text is computed from
        /// the context's CopyMethod.
        /// </summary>
        public CustomerCopyContext<Customer, CustomerRelationValue> CopyContext
        {
            get { return _value; }
            set
            {
                if (Equals(_value, value)) return;
                _value = value;
                OnPropertyChanged(() => FinishButtonText);
                OnPropertyChanged(() => CopyContext);
            }
        }

        public INorrorelGridContext GridContext
        {
            get { return _gridContext; }
            private set
            {
                if (Equals(_gridContext, value)) return;
                _gridContext = value;
                OnPropertyChanged(() => GridContext);
            }
        }

        public NorrorelFilter<CustomerRelationValue> ProgressGridFilter
        {
            get { return _progressGridFilter; }
            set
            {
                if (Equals(_progressGridFilter, value)) return;
                _progressGridFilter = value;
                OnPropertyChanged(() => ProgressGridFilter);
            }
        }

        public double LoadingProgressPercentage
        {
            get { return _loadingProgressPercentage; }
            set
            {
                if (_loadingProgressPercentage == value) return;
                _loadingProgressPercentage = value;
                OnPropertyChanged(() => LoadingProgressPercentage);
            }
        }

        /// <summary>
        /// Written during the copy to report how many steps are done; rows are matched to it
        /// through their StepValue numbers.
        /// </summary>
        public int AmountProgressed
        {
            get { return _amountProgressed; }
            set
            {
                if (_amountProgressed == value) return;
                _amountProgressed = value;
                OnPropertyChanged(() => AmountProgressed);

                // Zero means no step has finished yet, so the row images keep the state they had.
                if (value == 0)
                    return;

                // Worked example: with value 3, rows with StepValue 1, 2 and 3 get the Ok image
                // and the row with StepValue 4 gets Loading. When value is the last step, no row
                // matches value + 1 and nothing shows Loading. SingleOrDefault throws if two rows
                // share a StepValue, which the numbering in PopulateCustomerRelationValues and
                // ExecuteCopy keeps from happening.
                CopyContext.SelectionValues.Where(x => x.StepValue <= value).ForEach(x => x.ProgressImage = NorrorelImage.Ok);
                var item = CopyContext.SelectionValues.SingleOrDefault(x => x.StepValue == value + 1);
                if (item != null)
                    item.ProgressImage = BestmixImage.Loading;
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Selection;

        private CustomerCopyContext<Customer, CustomerRelationValue> _value;

        private INorrorelGridContext _gridContext;

        private NorrorelFilter<CustomerRelationValue> _progressGridFilter;

        private double _loadingProgressPercentage;

        private int _amountProgressed;

        /// <summary>
        /// Setting CopyContext through the property raises change notifications for both
        /// CopyContext and FinishButtonText.
        /// </summary>
        public SelectCustomerRelationsViewModel(CustomerCopyContext<Customer, CustomerRelationValue> copyContext)
        {
            Header = BestmixToken.UILabel_SelectCustomerData;
            CopyContext = copyContext;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The progress grid reads this filter through DynamicFixedFilter, so once the copy
            // starts only rows whose IsSelected is true are shown.
            ProgressGridFilter = new NorrorelFilter<CustomerRelationValue>(x => x.IsSelected, NorrorelFilterOperator.Equals, true);
            PopulateCustomerRelationValues();

            GridContext = CreateSelectionGridContext();
        }

        /// <summary>
        /// Builds one CustomerRelationValue per related type, wires their parent and child links,
        /// and appends them to CopyContext.SelectionValues.
        /// </summary>
        private void PopulateCustomerRelationValues()
        {
            // Keyed by type so that AddRelation can find the row built for each type.
            var selectionValuesByEnumDict = new Dictionary<BestmixCustomerRelatedDomainType, CustomerRelationValue>();

            // Links the pair both ways: the parent row lists the child in ChildRelations, and the
            // child row lists the parent in ParentRelations. The dictionary indexer throws
            // KeyNotFoundException if either type was not added in the loop below.
            void AddRelation(BestmixCustomerRelatedDomainType parent, BestmixCustomerRelatedDomainType child)
            {
                selectionValuesByEnumDict[parent].ChildRelations.Add(selectionValuesByEnumDict[child]);
                selectionValuesByEnumDict[child].ParentRelations.Add(selectionValuesByEnumDict[parent]);
            }

            // The three feature flags passed here are the same ones checked further down before
            // the product and product master links are added.
            var types = BestmixCustomerRelatedDomainType.GetAll(Permissions.HasFeature(BestmixFeature.ManageProducts), Permissions.HasFeature(BestmixFeature.ManageProductMasters), Permissions.HasFeature(BestmixFeature.Feed));
            int number = 0;
            foreach (var type in types)
            {
                // Steps are numbered 1, 2, 3 and so on, in the order GetAll returns the types.
                // AmountProgressed later matches rows by this number. Only step 1 starts with the
                // Loading image, so the first row appears in progress as soon as the progress grid
                // is shown.
                var relation = new CustomerRelationValue(type.Name, ++number, true);
                if (relation.StepValue == 1)
                    relation.ProgressImage = BestmixImage.Loading;

                // Dictionary.Add throws if GetAll returns the same type twice.
                selectionValuesByEnumDict.Add(type, relation);
            }

            AddRelation(BestmixCustomerRelatedDomainType.RecipeProjects, BestmixCustomerRelatedDomainType.Recipes);
            AddRelation(BestmixCustomerRelatedDomainType.RecipeProjects, BestmixCustomerRelatedDomainType.IngredientPriceLists);
            AddRelation(BestmixCustomerRelatedDomainType.RecipeProjects, BestmixCustomerRelatedDomainType.Ingredients);

            AddRelation(BestmixCustomerRelatedDomainType.RationProjects, BestmixCustomerRelatedDomainType.Rations);
            AddRelation(BestmixCustomerRelatedDomainType.RationProjects, BestmixCustomerRelatedDomainType.Recipes);
            AddRelation(BestmixCustomerRelatedDomainType.RationProjects, BestmixCustomerRelatedDomainType.IngredientPriceLists);
            AddRelation(BestmixCustomerRelatedDomainType.RationProjects, BestmixCustomerRelatedDomainType.Ingredients);

            AddRelation(BestmixCustomerRelatedDomainType.ForecastLists, BestmixCustomerRelatedDomainType.Recipes);
            AddRelation(BestmixCustomerRelatedDomainType.ForecastLists, BestmixCustomerRelatedDomainType.Rations);
            AddRelation(BestmixCustomerRelatedDomainType.ForecastLists, BestmixCustomerRelatedDomainType.IngredientPriceLists);
            AddRelation(BestmixCustomerRelatedDomainType.ForecastLists, BestmixCustomerRelatedDomainType.Ingredients);

            AddRelation(BestmixCustomerRelatedDomainType.StockLists, BestmixCustomerRelatedDomainType.Ingredients);

            AddRelation(BestmixCustomerRelatedDomainType.Rations, BestmixCustomerRelatedDomainType.Recipes);
            AddRelation(BestmixCustomerRelatedDomainType.Rations, BestmixCustomerRelatedDomainType.IngredientPriceLists);
            AddRelation(BestmixCustomerRelatedDomainType.Rations, BestmixCustomerRelatedDomainType.Ingredients);

            // These links are added only when the feature is present, under the same flag that was
            // passed to GetAll.
            if (Permissions.HasFeature(BestmixFeature.ManageProducts))
            {
                AddRelation(BestmixCustomerRelatedDomainType.Products, BestmixCustomerRelatedDomainType.ProductMasters);
                AddRelation(BestmixCustomerRelatedDomainType.Products, BestmixCustomerRelatedDomainType.Recipes);
                AddRelation(BestmixCustomerRelatedDomainType.Products, BestmixCustomerRelatedDomainType.IngredientPriceLists);
                AddRelation(BestmixCustomerRelatedDomainType.Products, BestmixCustomerRelatedDomainType.Ingredients);
            }

            if (Permissions.HasFeature(BestmixFeature.ManageProductMasters))
            {
                AddRelation(BestmixCustomerRelatedDomainType.ProductMasters, BestmixCustomerRelatedDomainType.Recipes);
                AddRelation(BestmixCustomerRelatedDomainType.ProductMasters, BestmixCustomerRelatedDomainType.IngredientPriceLists);
                AddRelation(BestmixCustomerRelatedDomainType.ProductMasters, BestmixCustomerRelatedDomainType.Ingredients);
            }

            AddRelation(BestmixCustomerRelatedDomainType.Recipes, BestmixCustomerRelatedDomainType.IngredientPriceLists);
            AddRelation(BestmixCustomerRelatedDomainType.Recipes, BestmixCustomerRelatedDomainType.Ingredients);

            AddRelation(BestmixCustomerRelatedDomainType.IngredientPriceLists, BestmixCustomerRelatedDomainType.Ingredients);

            // The rows are appended to the existing list, so any rows already in SelectionValues
            // stay in front of them.
            CopyContext.SelectionValues.AddRange(selectionValuesByEnumDict.Values);
        }

        public INorrorelGridContext CreateSelectionGridContext()
        {
            var grid = new NorrorelGridContext<CustomerRelationValue>();

            // The header checkbox starts checked, and toggling it calls HeaderCheckboxChanged to
            // set every row at once.
            grid.AddFieldCheckBox(NorrorelTranslateToken.Select, x => x.IsSelected, true)
                .WithShowHeaderCheckBox(true).WithHeaderCheckboxChanged(HeaderCheckboxChanged)
                .WithHeaderCheckboxDefaultChecked(true);
            grid.AddFieldText(BestmixToken.UILabel_Item, x => x.RelatedDomainType.TranslateToken.TokenTranslatedValue).WithWidthInStars();

            // Given as a lambda, so the grid reads the current SelectionValues each time it asks
            // for items.
            grid.DynamicItems = () => CopyContext.SelectionValues;
            grid.ShowFooter = false;
            grid.ShowTotalOnFooter = false;

            return grid;
        }

        /// <summary>
        /// Sets IsSelected on every row and raises the change for each one, so bound grid rows
        /// refresh.
        /// </summary>
        private void HeaderCheckboxChanged(bool value)
        {
            foreach (var item in CopyContext.SelectionValues)
            {
                item.IsSelected = value;
                item.NotifyOfPropertyChange(nameof(item.IsSelected));
            }
        }

        /// <summary>
        /// Shows a progress image and a name for each row. Through ProgressGridFilter it shows only
        /// selected rows. Headers, grid lines, the filter row and the footer are all hidden.
        /// </summary>
        public INorrorelGridContext CreateProgressGridContext()
        {
            var grid = new NorrorelGridContext<CustomerRelationValue>();

            grid.AddFieldImage(NorrorelImage.None, x => x.ProgressImage);
            grid.AddFieldText(NorrorelTranslateToken.Empty, x => x.RelatedDomainType.TranslateToken.TokenTranslatedValue).WithWidthInStars();

            grid.DynamicItems = () => CopyContext.SelectionValues;
            grid.DynamicFixedFilter = () => ProgressGridFilter;
            grid.ShowGridLines = false;
            grid.ShowIndicator = false;
            grid.ShowAutoFilterRow = false;
            grid.AlternateRowColor = NorrorelColor.None;
            grid.IsMultiSelect = false;
            grid.ShowFooter = false;
            grid.ShowTotalOnFooter = false;
            grid.ShowColumnHeaders = false;

            return grid;
        }


        /// <summary>
        /// Returns false when a check fails or the copy fails, and true only after every copy round
        /// succeeds. Messages for failures go to Errors, except the recipe/product rule, which
        /// shows a message box.
        /// </summary>
        public async Task<bool> OnFinish()
        {
            Errors.Clear();

            // This LINQ query is deferred, so it reads the IsSelected values when the foreach
            // below enumerates it.
            var selectedItems = CopyContext.SelectionValues.Where(x => x.IsSelected);

            #region Check all needed permissions

            using (WaitCursor.CreateWaitCursor())
            using (new BusyIndicator(this))
            {
                // With product management enabled, copying recipes also requires products to be
                // selected; otherwise a message box is shown and the copy does not start.
                if (Permissions.HasFeature(BestmixFeature.ManageProducts))
                {
                    if (CopyContext.SelectionValues.First(x => x.RelatedDomainTypeName == BestmixCustomerRelatedDomainType.Recipes.Name).IsSelected)
                    {
                        if (!CopyContext.SelectionValues.First(x => x.RelatedDomainTypeName == BestmixCustomerRelatedDomainType.Products.Name).IsSelected)
                        {
                            DialogProvider.ShowMessageBox(this, BestmixToken.ErrMsg_CopyNotPossibleBecauseProductMasterDoesNotExistOrHasNoActiveProduct, BestmixToken.UiLabel_CopyEntity.WithParamsToLower(BestmixDomainType.Customer.TranslateToken.TokenTranslatedValue));

                            return false;
                        }
                    }
                }

                // SharedUser and Livestock rows are left out of the read check. For every other
                // selected type, all of the source customer's objects of that type are loaded by
                // CustomerId. The first type without read permission on all of them adds an error
                // and stops the method.
                foreach (var selectedItem in selectedItems.Where(x => x.RelatedDomainTypeName != BestmixCustomerRelatedDomainType.SharedUser.Name && x.RelatedDomainTypeName != BestmixCustomerRelatedDomainType.Livestock.Name))
                {
                    var norrorelDomainType = BestmixCustomerRelatedDomainType.GetNorrorelDomainTypeByCustomerRelatedDomainType(selectedItem.RelatedDomainTypeName);
                    var objects = await ApiClient.GetListObjects(norrorelDomainType.ListObjectType, ApiFilter.ForField("CustomerId", CopyContext.SourceEntity.Id), false);

                    if (!Permissions.HasDataPermissionForAll(objects, EntityPermission.Read, false))
                    {
                        Errors.Add(BestmixToken.ErrMsg_NoAccesRightsForCopyCustomer.WithParamsToLower(norrorelDomainType.TranslateTokenPlural.TokenTranslatedValue));

                        return false;
                    }
                }
            }

            #endregion

            // Runs after the wait cursor and busy indicator are disposed, so the progress grid
            // takes over feedback during the copy.
            var result = await ExecuteCopy();
            if (!result.Success)
            {
                // The failure reason is cast to a translate token and shown as an error.
                Errors.Add((NorrorelTranslateToken)result.ReasonFailure);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the copy to the server in repeated rounds, passing the progress state back and
        /// forth, and returns the last response it received.
        /// </summary>
        protected async Task<FunctionResponse> ExecuteCopy()
        {
            // Adds a Finalize step numbered one past the current count. For example, with 9 rows
            // it gets StepValue 10, which keeps step numbers unique and in order.
            CopyContext.SelectionValues.Add(new CustomerRelationValue(BestmixCustomerRelatedDomainType.Finalize.Name, CopyContext.SelectionValues.Count + 1, true));

            // Replacing GridContext swaps the checkbox grid for the progress grid on the same
            // page.
            GridContext = CreateProgressGridContext();
            Header = BestmixToken.UiLabel_WaitForItemsToBeCopied;

            FunctionResponse response = null;
            // The handler is given lambdas for the two progress properties. AmountProgressed's
            // setter is where the row images are updated.
            using (var handler = new ProgressNotificationHandler(this, () => LoadingProgressPercentage, () => AmountProgressed))
            {
                var info = new CopyCustomerProgressInfo(false);
                info.SourceCustomerId = CopyContext.SourceEntity.Id;
                info.SelectionValues = CopyContext.SelectionValues;
                info.IsFirstCall = true;

                while (!info.IsFinished)
                {
                    response = await ExecuteFunction(ApiFunction.CopyCustomer, CopyContext.TargetEntity, new FunctionArgument().WithJsonObject(info), handler);
                    if (!response.Success)
                        break;
                    // Each round the server returns the next progress state. An unsuccessful round
                    // ends the loop at once; otherwise the loop ends only when that state reports
                    // IsFinished, so every successful server response must eventually set it.
                    info = response.Result.Json.FromJson<CopyCustomerProgressInfo>();
                    // The source id and the local SelectionValues replace whatever the server sent
                    // back for them. IsFirstCall is set to false so that only the first round is
                    // marked as first.
                    info.SourceCustomerId = CopyContext.SourceEntity.Id;
                    info.SelectionValues = CopyContext.SelectionValues;
                    info.IsFirstCall = false;
                }
            }

            // This holds either the failed round's response or the final successful one.
            return response;
        }

        public NorrorelTranslateToken GoToFinishButtonText => DisplayToken;

        /// <summary>
        /// The save methods show a Save label; every other copy method shows Copy.
        /// </summary>
        public NorrorelTranslateToken FinishButtonText => CopyContext.CopyMethod.IsIn(CopyMethod.SaveAs, CopyMethod.SaveAsCustomerSpecific) ? NorrorelTranslateToken.Button_Save : BestmixToken.UiLabel_Copy;
        public bool FinishFast => false;
    }
}

// A second declaration of ProductsLegacyViewModel's fields and of ProductCompendiumRules, moved here unchanged from
// ProductsLegacyViewModel.CompendiumRules.cs: ProductsLegacyViewModel.cs declares _wds, _validatorForSelectedProduct, _pageDirection
// and ProductCompendiumRules (a full property), ProductsLegacyViewModel.GenerateProducts.cs declares _productVersions with its
// initializer, and ProductsLegacyViewModel.cs carries the UseViewFrom attribute. The two versions compete, so this file
// is left out of the build.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.ApiInterfaces.DomainObjectInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Entities;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.DomainObjectWithSwitches;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Helpers;
using Norrorel.Framework.Frontend.Interfaces.Entities;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Validation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Commonality;
using Bestmix.Business.Helpers.FormulaCalculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.SharedFunctionExecutors.CommonCalcs;
using Bestmix.Business.SharedFunctionExecutors.CommonQueries;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.QueryDefinitions.QDProduct;
using Bestmix.Domain.Dtos.Commonality;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.Format;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers.FormulaManipulation;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;

using Bestmix.Business.Validators;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
    [UseViewFrom(typeof(ProductsViewModel))]
    public partial class ProductsLegacyViewModel : 
        WizardExPageViewModelBase, IFormulaCompositionViewModelConductor<Product>, ICanHaveMultipleViews, IHasFieldErrors
    {
        /// <summary>
        /// The working data set, the validator and the page direction have no initializer here, so
        /// each holds its type's default value until assigned.
        /// </summary>
        private WorkingDataSet _wds;
        private IValidator<Product> _validatorForSelectedProduct;
        private WizardExPageDirection _pageDirection;

        /// <summary>
        /// Holds a set of integers for each FormulaProductVersionsKey. Without an initializer it is
        /// null, so any read of or addition to it before a dictionary is assigned throws a
        /// NullReferenceException.
        /// </summary>
        private Dictionary<FormulaProductVersionsKey, HashSet<int>> _productVersions;
        /// <summary>
        /// As an auto-property it raises no property change when a new collection is assigned, so a
        /// bound view learns only of changes the collection itself reports. It is null until set.
        /// </summary>
        public NorrorelObservableCollection<ProductMasterCompendiumRuleRow> ProductCompendiumRules  { get; set;}
    }
}

/*
 * Shows the products linked to a product master as one part of the master's edit screen.
 * OnInitialized creates a FormulaProductMasterProductsViewModel from the parent edit view model's
 * TabManager, a grid-layout user-setting key and the current view mode. It then loads the products
 * linked to the current entity's id into that view model. ParentViewModel must be a
 * ProductMasterEditViewModel by the time OnInitialized runs. Otherwise the cast yields null and
 * reading TabManager throws.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters
{
    #pragma warning disable CS0108 // The member hides an inherited member; missing new keyword [MemberHidesOutOfBase]
    public class ProductMasterProductsViewModel : Norrorel.Framework.Frontend.ViewModels.Base.EditViewModelPartBase<Bestmix.Domain.DomainObjects.ProductMaster>, IProductMasterProductsViewModel, Norrorel.Framework.Frontend.Interfaces.ViewModels.IEditViewModelPart, Norrorel.Framework.Frontend.Interfaces.ViewModels.INorrorelViewModel, Caliburn.Micro.IScreen, Caliburn.Micro.IHaveDisplayName, Caliburn.Micro.IActivate, Caliburn.Micro.IDeactivate, Caliburn.Micro.IGuardClose, Caliburn.Micro.IClose, Caliburn.Micro.INotifyPropertyChangedEx, System.ComponentModel.INotifyPropertyChanged, Norrorel.Framework.Frontend.Interfaces.Other.ICanBeBusy, Norrorel.Framework.DomainObjectInterfaces.IHasImageWithToolTip, Norrorel.Framework.DomainObjectInterfaces.IHasDisplayToken, Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasValidity, Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.ITabProperties, Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IPinnable, Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasVisibility, Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.ICanPopOut, Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity, Norrorel.Framework.Frontend.Interfaces.ViewModels.IHasFieldsForValidation
    {
        /// <summary>
        /// Stays null until OnInitialized assigns it, so bindings read null before initialization.
        /// </summary>
        private Bestmix.Frontend.ViewModels.Main.Formulas.FormulaProductMasterProductsViewModel<Bestmix.Domain.DomainObjects.Formulas.Product> _formulaProductMasterProducts;
        public override Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken DisplayToken
        {
            get
            {
                return Bestmix.Domain.DomainTypes.BestmixDomainType.Product.TranslateTokenPlural;
            }
        }

        public Bestmix.Frontend.ViewModels.Main.Formulas.FormulaProductMasterProductsViewModel<Bestmix.Domain.DomainObjects.Formulas.Product> FormulaProductMasterProducts
        {
            get
            {
                return _formulaProductMasterProducts;
            }
            set
            {
                // Assigning the same instance, or null over null, raises no PropertyChanged, so
                // bound views do not refresh for nothing.
                if (System.Object.Equals(_formulaProductMasterProducts, value)) return;
                _formulaProductMasterProducts = value;
                OnPropertyChanged(nameof(FormulaProductMasterProducts));
            }
        }

        public ProductMasterEditViewModel ProductMasterEditViewModel
        {
            get
            {
                // The as cast yields null when the parent is some other type, so this getter never
                // throws on a mismatch.
                return ParentViewModel as ProductMasterEditViewModel;
            }
        }

        public override async System.Threading.Tasks.Task OnInitialized()
        {
            // The base part initializes before the steps below read Entity, IsViewMode and
            // ParentViewModel.
            await base.OnInitialized();

            // IsViewMode is a bool copied at construction, so the grid gets the mode the part has
            // at this moment. Assigning through the property raises PropertyChanged before any
            // rows are loaded.
            FormulaProductMasterProducts = new FormulaProductMasterProductsViewModel<Product>(this, ProductMasterEditViewModel.TabManager, UserSettingKey.ProductMaster_Products_GridLayout, IsViewMode, false);
            // The load is awaited, so OnInitialized completes only after the linked products for
            // Entity.Id have been fetched and set.
            await FormulaProductMasterProducts.GetAndSetLinkedProducts(Entity.Id, null);
        }

    }
}

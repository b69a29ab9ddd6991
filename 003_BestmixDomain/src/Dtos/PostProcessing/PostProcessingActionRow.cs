/*
 * Holds one formula's post-processing choices as observable properties for a hierarchical tree
 * list. Every settable property stores one field, returns early on an equal value, and otherwise
 * raises change events for its own name and for any derived property computed from it. The derived
 * properties (IsSubProduct, Image, Configuration, ProductLabelAction, ShouldDisableSaveProducts,
 * ShouldGenerateProduct, ParentHierarchicalKey, AutomationId) store nothing and are recomputed on
 * every read. Configuration and AutomationId read list objects through the inherited
 * GetListObject. The tree position comes from HierarchicalKey and a delegate that returns the
 * parent's key.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.PostProcessing
{
    /// <summary>
    /// One row of post-processing choices for an optimized formula, shown in a hierarchical tree
    /// list.
    /// </summary>
    public sealed class PostProcessingActionRow : OverwritableObjectWithListObjects, IHierarchicalTreeListViewItem, IHasAutomationId
    {
        private int _recipeId;
        private int _postProcessingRecipeId;
        private bool _isSubFormula;
        private ListProductMaster _productMaster;
        private int? _configurationId;
        private bool _generateReports;
        private bool _saveProducts;
        /// <summary>
        /// Stored name of the chosen label action; the action object, ShouldDisableSaveProducts and
        /// ShouldGenerateProduct are all computed from it.
        /// </summary>
        private string _productLabelActionName;
        private List<BestmixProductLabelAction> _productLabelActions;
        private bool _sendProducts;
        private bool _saveAsIngredient;
        private bool _saveProductPrice;
        /// <summary>
        /// The read-only flags below are stored apart from the action flags; no setter or derived
        /// property in this class reads them.
        /// </summary>
        private bool _generateReportsReadOnly;
        private bool _generateLabelsReadOnly;
        private bool _saveProductsReadOnly;
        private bool _sendProductsReadOnly;
        private bool _saveAsIngredientReadOnly;
        private bool _saveProductPriceReadOnly;
        private string _productActivationTypeName;
        private bool _setValidTillDateForPreviousProduct;
        /// <summary>
        /// Starts as false, the same as the bool default.
        /// </summary>
        private bool _isRejected = false;
        private string _hierarchicalKey;
        /// <summary>
        /// Supplies the parent row's key on demand instead of storing a copy of it.
        /// </summary>
        private System.Func<string> _parentKeyReference;

        public PostProcessingActionRow(int formulaId, string formulaTypeName, ListProductMaster productMaster, int idForTypedId)
        {
            // FormulaId, FormulaTypeName and TypedId have no setters, so they are fixed here for
            // the row's lifetime.
            FormulaId = formulaId;
            FormulaTypeName = formulaTypeName;
            // Assigning through the setter raises ProductMasterId and ProductMaster unless
            // productMaster is null, because a null value equals the initial null field.
            ProductMaster = productMaster;
            // The typed id is built from the type name and idForTypedId, which need not equal
            // formulaId.
            TypedId = NorrorelTypedId.Create(FormulaTypeName, idForTypedId);
        }

        public int FormulaId { get; }

        public int RecipeId
        {
            get => _recipeId;
            set
            {
                // The equality check makes a repeated assignment a no-op, so bindings see no
                // event; every setter in this class follows this pattern.
                if (_recipeId == value)
                {
                    return;
                }

                _recipeId = value;
                NotifyOfPropertyChange(nameof(RecipeId));
            }
        }

        /// <summary>
        /// Kept separate from RecipeId; no derived property depends on either id.
        /// </summary>
        public int PostProcessingRecipeId
        {
            get => _postProcessingRecipeId;
            set
            {
                if (_postProcessingRecipeId == value)
                {
                    return;
                }

                _postProcessingRecipeId = value;
                NotifyOfPropertyChange(nameof(PostProcessingRecipeId));
            }
        }

        /// <summary>
        /// Compared with the Recipe and Product domain type names. A name that matches neither gets
        /// the product image, and its IsSubProduct is always false.
        /// </summary>
        public string FormulaTypeName { get; }

        /// <summary>
        /// AutomationId takes the domain type for its list-object lookup from this id.
        /// </summary>
        public NorrorelTypedId TypedId { get; }

        public bool IsSubFormula
        {
            get => _isSubFormula;
            set
            {
                if (_isSubFormula == value)
                {
                    return;
                }

                _isSubFormula = value;

                // IsSubProduct is derived from this flag, so it is notified too.
                NotifyOfPropertyChange(nameof(IsSubProduct));
                NotifyOfPropertyChange(nameof(IsSubFormula));
            }
        }

        /// <summary>
        /// Only product rows can be sub-products; a recipe row stays false even when IsSubFormula
        /// is set.
        /// </summary>
        public bool IsSubProduct => IsSubFormula && FormulaTypeName == BestmixDomainType.Product.Name;

        public NorrorelImage Image
        {
            get
            {
                // Any type name other than recipe gets the product image.
                if (FormulaTypeName == BestmixDomainType.Recipe.Name)
                {
                    return BestmixImage.Recipe;
                }

                return BestmixImage.Product;
            }
        }

        /// <summary>
        /// Throws if ProductMaster is null.
        /// </summary>
        public int ProductMasterId => ProductMaster.Id;

        public ListProductMaster ProductMaster
        {
            get => _productMaster;
            set
            {
                // Uses object Equals, so a different instance that compares equal does not count
                // as a change.
                if (Equals(_productMaster, value))
                {
                    return;
                }

                _productMaster = value;
                NotifyOfPropertyChange(nameof(ProductMasterId));
                NotifyOfPropertyChange(nameof(ProductMaster));
            }
        }

        public int? ConfigurationId
        {
            get => _configurationId;
            set
            {
                // Nullable comparison: assigning null when the id is already null returns early.
                if (_configurationId == value)
                {
                    return;
                }

                _configurationId = value;
                // Configuration is looked up from ConfigurationId, so bindings on it are refreshed
                // here.
                NotifyOfPropertyChange(nameof(Configuration));
                NotifyOfPropertyChange(nameof(ConfigurationId));
            }
        }

        /// <summary>
        /// Derived from ConfigurationId, so it is not serialized.
        /// </summary>
        [JsonIgnore]
        public ListConfiguration Configuration => GetListObject<ListConfiguration>(ConfigurationId, true) as ListConfiguration;

        public bool GenerateReports
        {
            get => _generateReports;
            set
            {
                // GenerateReports is not part of ShouldDisableSaveProducts, so only
                // ShouldGenerateProduct is raised as derived. For example, with the label name
                // NoAction and every other flag false, ShouldGenerateProduct is false; setting
                // this to true makes it true.
                if (_generateReports == value)
                {
                    return;
                }

                _generateReports = value;
                // Each action flag below feeds ShouldGenerateProduct, so setters raise it
                // alongside their own name.
                NotifyOfPropertyChange(nameof(ShouldGenerateProduct));
                NotifyOfPropertyChange(nameof(GenerateReports));
            }
        }

        public bool SaveProducts
        {
            get => _saveProducts;
            set
            {
                if (_saveProducts == value)
                {
                    return;
                }

                // SaveProducts feeds only ShouldGenerateProduct and not ShouldDisableSaveProducts,
                // so turning it on never disables itself.
                _saveProducts = value;
                NotifyOfPropertyChange(nameof(ShouldGenerateProduct));
                // SaveProductsIsFalse is the inverse of this flag and needs its own notification.
                NotifyOfPropertyChange(nameof(SaveProductsIsFalse));
                NotifyOfPropertyChange(nameof(SaveProducts));
            }
        }

        public string ProductLabelActionName
        {
            get => _productLabelActionName;
            set
            {
                // string.Equals compares ordinally, and two nulls count as equal.
                if (string.Equals(_productLabelActionName, value))
                {
                    return;
                }

                _productLabelActionName = value;
                // The label action object and both derived flags depend on the name, which is the
                // only stored state.
                NotifyOfPropertyChange(nameof(ProductLabelAction));
                NotifyOfPropertyChange(nameof(ShouldDisableSaveProducts));
                NotifyOfPropertyChange(nameof(ShouldGenerateProduct));
                NotifyOfPropertyChange(nameof(ProductLabelActionName));
            }
        }

        /// <summary>
        /// Only the name is serialized; the object is resolved by name on every get.
        /// </summary>
        [JsonIgnore]
        public BestmixProductLabelAction ProductLabelAction
        {
            get => BestmixProductLabelAction.GetByName(ProductLabelActionName);
            set
            {
                // Compares with the action resolved from the current name rather than with a
                // stored object.
                if (Equals(ProductLabelAction, value))
                {
                    return;
                }

                // A null value clears the name; the name setter already raises the notifications
                // for the derived properties.
                ProductLabelActionName = value?.Name;
                NotifyOfPropertyChange(nameof(ProductLabelAction));
            }
        }

        public List<BestmixProductLabelAction> ProductLabelActions
        {
            // The list of offered actions is held apart from the chosen one; setting
            // ProductLabelAction does not consult it.
            get => _productLabelActions;
            set
            {
                if (Equals(_productLabelActions, value))
                {
                    return;
                }

                _productLabelActions = value;
                NotifyOfPropertyChange(nameof(ProductLabelActions));
            }
        }

        public bool SendProducts
        {
            get => _sendProducts;
            set
            {
                if (_sendProducts == value)
                {
                    return;
                }

                _sendProducts = value;
                // Send, ingredient and price saving all feed ShouldDisableSaveProducts, and
                // through it ShouldGenerateProduct, so these three setters raise both.
                NotifyOfPropertyChange(nameof(ShouldDisableSaveProducts));
                NotifyOfPropertyChange(nameof(ShouldGenerateProduct));
                NotifyOfPropertyChange(nameof(SendProducts));
            }
        }

        public bool SaveAsIngredient
        {
            get => _saveAsIngredient;
            set
            {
                if (_saveAsIngredient == value)
                {
                    return;
                }

                // For example, with the label name NoAction and no other flag on, turning this on
                // makes both ShouldDisableSaveProducts and ShouldGenerateProduct true.
                _saveAsIngredient = value;
                NotifyOfPropertyChange(nameof(ShouldDisableSaveProducts));
                NotifyOfPropertyChange(nameof(ShouldGenerateProduct));
                NotifyOfPropertyChange(nameof(SaveAsIngredient));
            }
        }

        public bool SaveProductPrice
        {
            get => _saveProductPrice;
            set
            {
                if (_saveProductPrice == value)
                {
                    return;
                }

                _saveProductPrice = value;
                NotifyOfPropertyChange(nameof(ShouldDisableSaveProducts));
                NotifyOfPropertyChange(nameof(ShouldGenerateProduct));
                NotifyOfPropertyChange(nameof(SaveProductPrice));
            }
        }

        /// <summary>
        /// True when a label action other than NoAction is chosen or any send, ingredient or price
        /// saving is on. A null label action name also differs from NoAction and counts as true.
        /// </summary>
        public bool ShouldDisableSaveProducts => ProductLabelActionName != BestmixProductLabelAction.NoAction.Name || SendProducts || SaveAsIngredient || SaveProductPrice;

        /// <summary>
        /// A product must be produced when it is saved, reported on, or needed by any action
        /// counted in ShouldDisableSaveProducts.
        /// </summary>
        public bool ShouldGenerateProduct => SaveProducts || GenerateReports || ShouldDisableSaveProducts;

        public string ProductActivationTypeName
        {
            get => _productActivationTypeName;
            set
            {
                if (string.Equals(_productActivationTypeName, value))
                {
                    return;
                }

                _productActivationTypeName = value;
                NotifyOfPropertyChange(nameof(ProductActivationTypeName));
            }
        }

        /// <summary>
        /// The property name is spelled Readonly, unlike its field; bindings must use the name as
        /// it is declared.
        /// </summary>
        public bool GenerateReportsReadonly
        {
            get => _generateReportsReadOnly;
            set
            {
                if (_generateReportsReadOnly == value)
                {
                    return;
                }

                _generateReportsReadOnly = value;
                // Raises only its own name, because no derived property depends on it.
                NotifyOfPropertyChange(nameof(GenerateReportsReadonly));
            }
        }

        public bool GenerateLabelsReadOnly
        {
            get => _generateLabelsReadOnly;
            set
            {
                if (_generateLabelsReadOnly == value)
                {
                    return;
                }

                _generateLabelsReadOnly = value;
                NotifyOfPropertyChange(nameof(GenerateLabelsReadOnly));
            }
        }

        public bool SaveProductsReadonly
        {
            get => _saveProductsReadOnly;
            set
            {
                if (_saveProductsReadOnly == value)
                {
                    return;
                }

                _saveProductsReadOnly = value;
                NotifyOfPropertyChange(nameof(SaveProductsReadonly));
            }
        }

        public bool SendProductsReadOnly
        {
            get => _sendProductsReadOnly;
            set
            {
                if (_sendProductsReadOnly == value)
                {
                    return;
                }

                _sendProductsReadOnly = value;
                NotifyOfPropertyChange(nameof(SendProductsReadOnly));
            }
        }

        public bool SaveAsIngredientReadOnly
        {
            get => _saveAsIngredientReadOnly;
            set
            {
                if (_saveAsIngredientReadOnly == value)
                {
                    return;
                }

                _saveAsIngredientReadOnly = value;
                NotifyOfPropertyChange(nameof(SaveAsIngredientReadOnly));
            }
        }

        public bool SaveProductPriceReadOnly
        {
            get => _saveProductPriceReadOnly;
            set
            {
                if (_saveProductPriceReadOnly == value)
                {
                    return;
                }

                _saveProductPriceReadOnly = value;
                NotifyOfPropertyChange(nameof(SaveProductPriceReadOnly));
            }
        }

        /// <summary>
        /// Computed on read; the SaveProducts setter raises its change event.
        /// </summary>
        public bool SaveProductsIsFalse => !SaveProducts;

        public bool SetValidTillDateForPreviousProduct
        {
            get => _setValidTillDateForPreviousProduct;
            set
            {
                if (_setValidTillDateForPreviousProduct == value)
                {
                    return;
                }

                // Stored and notified only; nothing in this class reads it.
                _setValidTillDateForPreviousProduct = value;
                NotifyOfPropertyChange(nameof(SetValidTillDateForPreviousProduct));
            }
        }

        public bool IsRejected
        {
            get => _isRejected;
            set
            {
                if (_isRejected == value)
                {
                    return;
                }

                // Only this name is raised, because no derived property reads the rejected state.
                _isRejected = value;
                NotifyOfPropertyChange(nameof(IsRejected));
            }
        }

        public string HierarchicalKey
        {
            get => _hierarchicalKey;
            set
            {
                // Ordinal comparison; two nulls count as equal.
                if (string.Equals(_hierarchicalKey, value))
                {
                    return;
                }
                // A change raises an event only on this row. A child whose delegate reads this key
                // sees the new value on its next read of ParentHierarchicalKey, but gets no change
                // event from this setter.
                _hierarchicalKey = value;
                NotifyOfPropertyChange(nameof(HierarchicalKey));
            }
        }

        /// <summary>
        /// Evaluated on each read through the delegate, so it follows the parent's current key;
        /// null when no reference is set.
        /// </summary>
        public string ParentHierarchicalKey => ParentKeyReference?.Invoke();

        public System.Func<string> ParentKeyReference
        {
            get => _parentKeyReference;
            set
            {
                // Delegate equality compares target and method, so assigning an equal delegate
                // raises nothing.
                if (Equals(_parentKeyReference, value))
                {
                    return;
                }
                _parentKeyReference = value;
                // The parent key is derived from the delegate, so it is notified with it.
                NotifyOfPropertyChange(nameof(ParentHierarchicalKey));
                NotifyOfPropertyChange(nameof(ParentKeyReference));
            }
        }

        /// <summary>
        /// Looks up the list object by the typed id's domain type and FormulaId, not the id used
        /// for TypedId. Its DomainKey, or null when no object is found, goes to the helper together
        /// with the type name.
        /// </summary>
        [JsonIgnore]
        public string AutomationId => AutomationIdHelper.GetAutomationIdForActionRow(FormulaTypeName, GetListObject(TypedId.DomainType, FormulaId)?.DomainKey);

    }
}

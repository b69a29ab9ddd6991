/*
 * Holds the state shared across the manage sub recipes wizard: inputs fixed by the constructor,
 * the chosen template and recipe to update, callbacks, and the field errors for the form. Each
 * setter returns early when the value is unchanged and otherwise raises a property change, so the
 * assignments in the constructor raise changes too. Template and RecipeToUpdate are not stored but
 * looked up through GetListObject from their ids. The id setters also raise a change for them, so
 * bindings to them refresh.
 */
using System;
using System.Collections.Generic;

using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.DynamicQueries;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects.Formulas;
using Norrorel.Framework.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.ManageSubRecipes
{
    public class FormulaManageSubRecipesSettings : OverwritableObjectWithListObjects, IHasFieldErrors
    {
        /// <summary>
        /// The instance is never replaced, so pages clear or add errors on it in place.
        /// </summary>
        public NorrorelFieldErrors FieldErrors { get; } = new NorrorelFieldErrors();
        /// <summary>
        /// Fixed at construction: these two have no setter and raise no change.
        /// </summary>
        public bool IsCustomerSpecific { get; }
        public bool IsConcentrate { get; }

        /// <summary>
        /// Every argument is stored through its property and none is checked for null;
        /// defaulTemplateId becomes the initial TemplateId.
        /// </summary>
        public FormulaManageSubRecipesSettings(
            Formula parentFormula,
            NorrorelFilter<ListCustomer> customerFilter,
            IEnumerable<(NorrorelTypedId oriMatId, NorrorelTypedId altMatId, bool isChange, int? cccId)> selectedMaterials,
            Func<FormulaManageSubRecipesSettings, bool, Task<bool>> onWizardFinish,
            List<int> possibleRecipeTemplates,
            int? defaulTemplateId,
            bool customerIsReadonly = false,
            bool isCustomerSpecific = false,
            bool isConcentrate = false)
        {
            ParentFormula = parentFormula;
            CustomerFilter = customerFilter;
            SelectedMaterials = selectedMaterials;
            OnWizardFinish = onWizardFinish;
            PossibleRecipeTemplates = possibleRecipeTemplates;
            TemplateId = defaulTemplateId;
            CustomerIsReadonly = customerIsReadonly;
            IsCustomerSpecific = isCustomerSpecific;
            IsConcentrate = isConcentrate;
        }
        
        private Func<Task> validateEntity;
        public Func<Task> ValidateEntity
        {
            get =>validateEntity;
            set
            {
                // Delegates compare by target and method, so assigning a delegate for the same
                // method on the same target raises no change.
                if (object.Equals(validateEntity, value)) return;
                validateEntity = value;
                NotifyOfPropertyChange();
            }
        }
        
        private Formula parentFormula;
        public Formula ParentFormula
        {
            get => parentFormula;
            set
            {
                if (object.Equals(parentFormula, value)) return;
                parentFormula = value;
                NotifyOfPropertyChange();
            }
        }
        
        private Recipe subRecipe;
        /// <summary>
        /// Full recipe loaded when the recipe selection page is left; null when no recipe id was
        /// set.
        /// </summary>
        public Recipe SubRecipe
        {
            get => subRecipe;
            set
            {
                if (object.Equals(subRecipe, value)) return;
                subRecipe = value;
                NotifyOfPropertyChange();
            }
        }

        private NorrorelFilter<ListCustomer> customerFilter;
        public NorrorelFilter<ListCustomer> CustomerFilter
        {
            get => customerFilter;
            // The internal setters on CustomerFilter, SelectedMaterials and OnWizardFinish let
            // only this assembly replace these inputs after construction.
            internal set
            {
                if (object.Equals(customerFilter, value)) return;
                customerFilter = value;
                NotifyOfPropertyChange();
            }
        }

        private int? templateId;
        public int? TemplateId
        {
            get => templateId;
            set
            {
                // int? compares by value, so setting 5 over 5, or null over null, does nothing.
                // Otherwise the derived Template is announced before TemplateId itself.
                if (templateId == value) return;
                templateId = value;
                NotifyOfPropertyChange(nameof(Template));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Resolved on each read from the list objects by TemplateId; nothing is cached here.
        /// </summary>
        public ListRecipeTemplate Template => GetListObject<ListRecipeTemplate>(TemplateId);
        
        private bool customerIsReadonly;
        public bool CustomerIsReadonly
        {
            get => customerIsReadonly;
            set
            {
                if (customerIsReadonly == value) return;
                customerIsReadonly = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Each tuple holds oriMatId, altMatId, an isChange flag and an optional cccId. The recipe
        /// selection page reads only cccId, to check whether any of them differs from -1.
        /// </summary>
        private IEnumerable<(NorrorelTypedId oriMatId, NorrorelTypedId altMatId, bool isChange, int? cccId)> selectedMaterials;
        public IEnumerable<(NorrorelTypedId oriMatId, NorrorelTypedId altMatId, bool isChange, int? cccId)> SelectedMaterials
        {
            get => selectedMaterials;
            internal set
            {
                if (object.Equals(selectedMaterials, value)) return;
                selectedMaterials = value;
                NotifyOfPropertyChange();
            }
        }

        private Func<FormulaManageSubRecipesSettings, bool, Task<bool>> onWizardFinish;
        /// <summary>
        /// Takes these settings and a bool and returns Task&lt;bool&gt;; nothing in this class
        /// calls it.
        /// </summary>
        public Func<FormulaManageSubRecipesSettings, bool, Task<bool>> OnWizardFinish
        {
            get => onWizardFinish;
            internal set
            {
                if (object.Equals(onWizardFinish, value)) return;
                onWizardFinish = value;
                NotifyOfPropertyChange();
            }
        }
        
        private List<int> possibleRecipeTemplates;
        public List<int> PossibleRecipeTemplates
        {
            get => possibleRecipeTemplates;
            set
            {
                if (object.Equals(possibleRecipeTemplates, value)) return;
                possibleRecipeTemplates = value;
                NotifyOfPropertyChange();
            }
        }

        private int? recipeToUpdateId;
        public int? RecipeToUpdateId
        {
            get => recipeToUpdateId;
            set
            {
                // Null and 0 are distinct values here, though the recipe page treats both as no
                // selection. A change also announces RecipeToUpdate, so the lookup shows the new
                // recipe.
                if (recipeToUpdateId == value) return;
                recipeToUpdateId = value;
                NotifyOfPropertyChange(nameof(RecipeToUpdate));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Looked up on each read by RecipeToUpdateId, like Template.
        /// </summary>
        public ListRecipe RecipeToUpdate => GetListObject<ListRecipe>(RecipeToUpdateId);
    }
}

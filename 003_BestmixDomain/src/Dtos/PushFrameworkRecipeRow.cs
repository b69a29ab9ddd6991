/*
 * Row tying a target recipe to a framework recipe and an optional push-pull framework, with
 * selection and read-only flags and an optional top-level framework formula id. The constructor
 * assigns through the setters, so arguments equal to the field defaults raise no notifications.
 * Recipe, FrameworkRecipe and PushPullFramework are looked up from their ids through GetListObject
 * and left out of JSON. IsPartOfCascadeTree is computed from IsReadOnly and
 * TopLevelFrameworkFormulaId, so both setters notify it.
 */
using System;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos
{
    public partial class PushFrameworkRecipeRow : OverwritableObjectWithListObjects
    {
        private bool _isSelected;
        private bool _isReadOnly;
        private int _recipeId;
        private int _frameworkFormulaId;
        private int? _pushPullFrameworkId;
        /// <summary>
        /// Null means the row has no top-level framework formula; a value on its own makes the row
        /// part of a cascade tree.
        /// </summary>
        private int? _topLevelFrameworkFormulaId;

        public PushFrameworkRecipeRow(int recipeId,
            bool isSelected,
            int? pushPullFrameworkId,
            int frameworkFormulaId,
            int? topLevelFrameworkFormulaId)
        {
            // IsReadOnly is not a parameter and starts false, so right after construction
            // IsPartOfCascadeTree depends only on topLevelFrameworkFormulaId.
            RecipeId = recipeId;
            IsSelected = isSelected;
            PushPullFrameworkId = pushPullFrameworkId;
            FrameworkFormulaId = frameworkFormulaId;
            TopLevelFrameworkFormulaId = topLevelFrameworkFormulaId;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyOfPropertyChange(nameof(IsSelected));
                }
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    // The name is passed as a string literal, so renaming IsPartOfCascadeTree
                    // requires changing this string and the one in TopLevelFrameworkFormulaId as
                    // well, or bound views stop refreshing.
                    NotifyOfPropertyChange("IsPartOfCascadeTree");
                    NotifyOfPropertyChange(nameof(IsReadOnly));
                }
            }
        }

        public int RecipeId
        {
            get => _recipeId;
            set
            {
                if (_recipeId != value)
                {
                    _recipeId = value;
                    NotifyOfPropertyChange(nameof(Recipe));
                    NotifyOfPropertyChange(nameof(RecipeId));
                }
            }
        }

        [JsonIgnore]
        public ListRecipe Recipe => GetListObject<ListRecipe>(RecipeId);

        public int FrameworkFormulaId
        {
            get => _frameworkFormulaId;
            set
            {
                if (_frameworkFormulaId != value)
                {
                    _frameworkFormulaId = value;
                    // The display value reads FrameworkRecipe, so a new framework formula id must
                    // refresh both.
                    NotifyOfPropertyChange(nameof(FrameworkRecipe));
                    NotifyOfPropertyChange(nameof(FrameworkRecipeDisplayValue));
                    NotifyOfPropertyChange(nameof(FrameworkFormulaId));
                }
            }
        }

        [JsonIgnore]
        public ListRecipe FrameworkRecipe => GetListObject<ListRecipe>(FrameworkFormulaId);

        [JsonIgnore]
        public string FrameworkRecipeDisplayValue => FrameworkRecipe?.DisplayValue ?? String.Empty;

        public int? PushPullFrameworkId
        {
            get => _pushPullFrameworkId;
            set
            {
                if (_pushPullFrameworkId != value)
                {
                    _pushPullFrameworkId = value;
                    // The resolved framework and its description both depend on this id, so all
                    // three names are notified.
                    NotifyOfPropertyChange(nameof(PushPullFramework));
                    NotifyOfPropertyChange(nameof(PushPullFrameworkDescriptionOrNoDescription));
                    NotifyOfPropertyChange(nameof(PushPullFrameworkId));
                }
            }
        }

        [JsonIgnore]
        public ListPushPullFramework PushPullFramework => GetListObject<ListPushPullFramework>(PushPullFrameworkId);

        [JsonIgnore]
        public string PushPullFrameworkDescriptionOrNoDescription => PushPullFramework?.DescriptionOrNoDescription;

        /// <summary>
        /// A row belongs to a cascade tree when it is locked or pushed from a top-level framework
        /// formula.
        /// </summary>
        [JsonIgnore]
        public bool IsPartOfCascadeTree => IsReadOnly || TopLevelFrameworkFormulaId.HasValue;

        /// <summary>
        /// Example: with IsReadOnly false and this set to 12, the row is part of a cascade tree;
        /// setting it back to null makes IsPartOfCascadeTree false and notifies it.
        /// </summary>
        public int? TopLevelFrameworkFormulaId
        {
            get => _topLevelFrameworkFormulaId;
            set
            {
                if (_topLevelFrameworkFormulaId != value)
                {
                    _topLevelFrameworkFormulaId = value;
                    NotifyOfPropertyChange("IsPartOfCascadeTree");
                    NotifyOfPropertyChange(nameof(TopLevelFrameworkFormulaId));
                }
            }
        }
    }
}

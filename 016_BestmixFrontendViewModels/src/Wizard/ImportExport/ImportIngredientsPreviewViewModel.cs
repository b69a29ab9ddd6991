/*
 * The ingredient import preview page, with separate grids for on-product and on-dry-matter
 * analysis values. It delegates grid construction to the preview helper held in the shared
 * import/export state. It exposes the grid contexts and row lists as change-notifying properties
 * for the view. Each activation runs the base preview page logic first, then asks the helper for
 * fresh grid contexts for both tabs.
 */
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.ImportExport.Domain.Helpers;
using System.Collections.Generic;
using Bestmix.Domain.Dtos.ImportExport;

namespace Bestmix.Frontend.ViewModels.Wizard.ImportExport
{
    public class ImportIngredientsPreviewViewModel : ImportPreviewViewModel
    {
        /// <summary>
        /// Used to reach the preview helper that builds the grids.
        /// </summary>
        private readonly ISharedImportExport _sharedState;

        public override NorrorelTranslateToken DisplayToken
        {
            get { return BestmixToken.Navigation_PreviewIngredients; }
        }

        private INorrorelGridContext _onProductPreviewGridContext;
        public INorrorelGridContext OnProductPreviewGridContext
        {
            get => _onProductPreviewGridContext;
            set
            {
                // Skips the notification when the same or an equal context is assigned again.
                if (Equals(_onProductPreviewGridContext, value))
                {
                    return;
                }

                _onProductPreviewGridContext = value;
                OnPropertyChanged();
            }
        }

        private List<ImportIngredientPreviewRow> _onProductPreviewItems = new();
        public List<ImportIngredientPreviewRow> OnProductPreviewItems
        {
            get => _onProductPreviewItems;
            set
            {
                // The comparison is on the list object, so changing items in place raises no
                // notification; assign a new list to refresh bindings.
                if (Equals(_onProductPreviewItems, value))
                {
                    return;
                }

                _onProductPreviewItems = value;
                OnPropertyChanged();
            }
        }

        private INorrorelGridContext _onDryMatterPreviewGridContext;
        public INorrorelGridContext OnDryMatterPreviewGridContext
        {
            get => _onDryMatterPreviewGridContext;
            set
            {
                if (Equals(_onDryMatterPreviewGridContext, value))
                {
                    return;
                }

                _onDryMatterPreviewGridContext = value;
                OnPropertyChanged();
            }
        }

        private List<ImportIngredientPreviewRow> _onDryMatterPreviewItems = new();
        public List<ImportIngredientPreviewRow> OnDryMatterPreviewItems
        {
            get => _onDryMatterPreviewItems;
            set
            {
                if (Equals(_onDryMatterPreviewItems, value))
                {
                    return;
                }

                _onDryMatterPreviewItems = value;
                OnPropertyChanged();
            }
        }

        public ImportIngredientsPreviewViewModel(ISharedImportExport sharedState, NorrorelTranslateToken goToFinishButton) :
            base(sharedState, goToFinishButton)
        {
            _sharedState = sharedState;
        }
        
        public override async Task OnActivated()
        {
            // Base activation completes before the grid contexts are built.
            await base.OnActivated();
            CreatePreviewContexts();
        }

        private void CreatePreviewContexts()
        {
            // The tab token names select which layout the helper builds. With
            // ImportIngredientsPreviewHelper, any other name would yield null.
            OnProductPreviewGridContext = _sharedState.PreviewHelper.CreateGridContext(BestmixToken.Navigation_AnalysisOnProduct.Name);
            OnDryMatterPreviewGridContext = _sharedState.PreviewHelper.CreateGridContext(BestmixToken.Navigation_AnalysisOnDryMatter.Name);

        }
    }

}

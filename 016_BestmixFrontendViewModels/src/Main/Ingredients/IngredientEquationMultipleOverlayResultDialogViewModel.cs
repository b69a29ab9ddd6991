/*
 * Presents equation results for several overlay entities side by side. Each entity gets one tab
 * for the analysis on product and one for the analysis on dry matter. The data class carries the
 * constructor inputs, and the dialog stores the overlay list, the results and the grid setting
 * keys. When SetContexts is called, the dialog builds both folder navigations and all tabs. Each
 * tab holds its own grid context, and a nutrient folder change on either navigation is applied to
 * every tab of that basis.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.ListObjects;
using Caliburn.Micro;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    /// <summary>
    /// Parameter bag for the dialog constructor. HasAnalysis, NutrientSelectionTable,
    /// NutrientViewName, WithCancelButton and OverrideDisplayToken go to the base dialog; the
    /// remaining values are stored by the dialog itself.
    /// </summary>
    public class IngredientEquationMultipleOverlayResultDialogViewModelData
    {
        public IHasAnalysis HasAnalysis { get; set; }
        public ListNutrientSelectionTable NutrientSelectionTable { get; set; }
        public string NutrientViewName { get; set; }
        public bool WithCancelButton { get; set; }
        public NorrorelTranslateToken OverrideDisplayToken { get; set; }
        public IEnumerable<IListObject> OverlayEntities { get; set; }
        /// <summary>
        /// Keyed by overlay entity Id; SetContexts expects an entry for every entity in
        /// OverlayEntities.
        /// </summary>
        public Dictionary<int, IngredientEquationResultWrapper> EquationResultWrappedByOverlayEntityId { get; set; }
        public NorrorelUserSettingKey AnalysisOnProductGridControlUserSettingKey { get; set; }
        public NorrorelUserSettingKey AnalysisOnDryMatterGridControlUserSettingKey { get; set; }
    }
    
    public class IngredientEquationMultipleOverlayResultDialogViewModel : IngredientEquationResultDialogViewModel
    {

        private IEnumerable<IListObject> _overlayEntities;
        private Dictionary<int, IngredientEquationResultWrapper> _equationResultWrappedByOverlayEntityId;
        private NorrorelUserSettingKey _analysisOnProductGridControlUserSettingKeyValue;
        private NorrorelUserSettingKey _analysisOnDryMatterGridControlUserSettingKeyValue;
        private IObservableCollection<IngredientEquationMultipleOverlayResultTabViewModel> _analysisOnProductViewModels;
        private IObservableCollection<IngredientEquationMultipleOverlayResultTabViewModel> _analysisOnDryMatterViewModels;


        /// <summary>
        /// Raises change notification under this private property's own name; the setting below
        /// compares with Equals first, so an equal key raises nothing.
        /// </summary>
        private NorrorelUserSettingKey _analysisOnProductGridControlUserSettingKey
        {
            get => _analysisOnProductGridControlUserSettingKeyValue;
            set
            {
                if (Equals(_analysisOnProductGridControlUserSettingKeyValue, value))
                    return;
                _analysisOnProductGridControlUserSettingKeyValue = value;
                OnPropertyChanged(nameof(_analysisOnProductGridControlUserSettingKey));
            }
        }
        private NorrorelUserSettingKey _analysisOnDryMatterGridControlUserSettingKey
        {
            get => _analysisOnDryMatterGridControlUserSettingKeyValue;
            set
            {
                if (Equals(_analysisOnDryMatterGridControlUserSettingKeyValue, value))
                    return;
                _analysisOnDryMatterGridControlUserSettingKeyValue = value;
                OnPropertyChanged(nameof(_analysisOnDryMatterGridControlUserSettingKey));
            }
        }
        public IObservableCollection<IngredientEquationMultipleOverlayResultTabViewModel> AnalysisOnProductViewModels
        {
            get => _analysisOnProductViewModels;
            set
            {
                if (Equals(_analysisOnProductViewModels, value))
                    return;
                _analysisOnProductViewModels = value;
                OnPropertyChanged(nameof(AnalysisOnProductViewModels));
            }
        }
        public IObservableCollection<IngredientEquationMultipleOverlayResultTabViewModel> AnalysisOnDryMatterViewModels
        {
            get => _analysisOnDryMatterViewModels;
            set
            {
                if (Equals(_analysisOnDryMatterViewModels, value))
                    return;
                _analysisOnDryMatterViewModels = value;
                OnPropertyChanged(nameof(AnalysisOnDryMatterViewModels));
            }
        }

        
        /// <summary>
        /// Passes null as the base's second argument and forwards the shared dialog settings; the
        /// overlay data is only stored here and turned into tabs by SetContexts.
        /// </summary>
        public IngredientEquationMultipleOverlayResultDialogViewModel(IngredientEquationMultipleOverlayResultDialogViewModelData data) : base(data.HasAnalysis, null, data.NutrientSelectionTable, data.NutrientViewName, data.WithCancelButton, data.OverrideDisplayToken)
        {
            _overlayEntities = data.OverlayEntities;
            _equationResultWrappedByOverlayEntityId = data.EquationResultWrappedByOverlayEntityId;
            _analysisOnProductGridControlUserSettingKey = data.AnalysisOnProductGridControlUserSettingKey;
            _analysisOnDryMatterGridControlUserSettingKey = data.AnalysisOnDryMatterGridControlUserSettingKey;

            // Created here, empty, so SetContexts can add tabs to them directly.
            AnalysisOnProductViewModels = new BindableCollection<IngredientEquationMultipleOverlayResultTabViewModel>();
            AnalysisOnDryMatterViewModels = new BindableCollection<IngredientEquationMultipleOverlayResultTabViewModel>();

          
        }

        protected override void SetContexts(IList<ListNutrient> nutrients)
        {
            // Both navigations start from the same nutrient list but report to different handlers,
            // so product and dry matter tabs follow their own folder selection.
            NutrientFolderOnProductNavigation = new FolderNavigationViewModel<ListNutrient>(nutrients, OnProductNutrientFolderChanged);
            NutrientFolderOnDryMatterNavigation = new FolderNavigationViewModel<ListNutrient>(nutrients, OnDryMatterNutrientFolderChanged);

            // Tabs are added in the enumeration order of the overlay entities, so both collections
            // list the entities in the same order; an empty overlay list leaves both collections
            // empty.
            foreach (var overlayEntity in _overlayEntities)
            {
                // Dictionary indexer: an overlay entity without a result throws
                // KeyNotFoundException, and no tabs are built for the entities after it.
                var equationResultWrapped = _equationResultWrappedByOverlayEntityId[overlayEntity.Id];

                var analysisOnProductTabViewModel = new IngredientEquationMultipleOverlayResultTabViewModel(
                    overlayEntity,
                    equationResultWrapped.AnalysisOnProduct,
                    _analysisOnProductGridControlUserSettingKey);
                  // Each tab receives the result of a separate CreateAnalysisContext call before
                  // it is added to the collection.
                  analysisOnProductTabViewModel.SetContexts(CreateAnalysisContext());
                AnalysisOnProductViewModels.Add(analysisOnProductTabViewModel);

                // Every dry matter tab uses one settings key and every product tab the other, so
                // grid settings are shared across overlay entities within a basis.
                var analysisOnDryMatterTabViewModel = new IngredientEquationMultipleOverlayResultTabViewModel(
                    overlayEntity,
                    equationResultWrapped.AnalysisOnDryMatter,
                    _analysisOnDryMatterGridControlUserSettingKey);
                analysisOnDryMatterTabViewModel.SetContexts(CreateAnalysisContext());
                AnalysisOnDryMatterViewModels.Add(analysisOnDryMatterTabViewModel);
            }
        }
        

        private void OnProductNutrientFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds)
        {
            // Fans the folder change out to the analysis context of every product tab through the
            // base NutrientFolderChanged.
            AnalysisOnProductViewModels.ForEach(vm =>
            {
                NutrientFolderChanged(vm.AnalysisContext, token, folder, allFoldersIds);
            });
        }

        private void OnDryMatterNutrientFolderChanged(NorrorelTranslateToken token, IFolder folder, IEnumerable<int> allFoldersIds)
        {
            // The same fan-out for the dry matter tabs only; product tabs are not touched by this
            // navigation.
            AnalysisOnDryMatterViewModels.ForEach(vm =>
            {
                NutrientFolderChanged(vm.AnalysisContext, token, folder, allFoldersIds);
            });
        }
    }
    
   /// <summary>
   /// One tab of the dialog, named after its overlay entity and holding that entity's analysis rows
   /// and the settings key for its grid.
   /// </summary>
   public class IngredientEquationMultipleOverlayResultTabViewModel : ViewModelBase
   {
       private NorrorelGridContext<EquationResultAnalysis> _analysisContext;

       private List<EquationResultAnalysis> _equationResultAnalysis;

       private IListObject _overlayEntity;

       private NorrorelUserSettingKey _analysisGridUserSettingKey;

       /// <summary>
       /// Null when no overlay entity was given.
       /// </summary>
       public override NorrorelTranslateToken DisplayToken => _overlayEntity?.DisplayToken;

       public NorrorelGridContext<EquationResultAnalysis> AnalysisContext
       {
            get => _analysisContext;
            set
                   {
                    if (Equals(_analysisContext, value))
                    return;
                     _analysisContext = value;
                     OnPropertyChanged(nameof(AnalysisContext));
                       }
       }

       public List<EquationResultAnalysis> EquationResultAnalysis
       {
                get => _equationResultAnalysis;
               set
               {
                 if (Equals(_equationResultAnalysis, value))
                       return;
                 _equationResultAnalysis = value;
                 OnPropertyChanged(nameof(EquationResultAnalysis));
                 }

           }
       /// <summary>
       /// AnalysisContext stays null until SetContexts is called.
       /// </summary>
       public IngredientEquationMultipleOverlayResultTabViewModel(IListObject overlayEntity, List<EquationResultAnalysis> equationResultAnalysis, NorrorelUserSettingKey analysisGridUserSettingKey)
       {
           _overlayEntity = overlayEntity;
           EquationResultAnalysis = equationResultAnalysis;
           _analysisGridUserSettingKey = analysisGridUserSettingKey;
        }
    
    
       public void SetContexts(NorrorelGridContext<EquationResultAnalysis> analysisContext)
       {
           AnalysisContext = analysisContext;
           // A delegate over the property, so assigning a new EquationResultAnalysis list later
           // changes what the delegate returns without rebuilding the context.
           AnalysisContext.DynamicItems = () => EquationResultAnalysis;

           // Settings come from the key given to the constructor, fetched or created on each call.
           AnalysisContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_analysisGridUserSettingKey);
        }
    
}
}

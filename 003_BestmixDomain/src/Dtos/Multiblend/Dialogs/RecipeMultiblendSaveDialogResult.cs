/*
 * Holds the choices made in a multiblend recipe save dialog: which parts to save (global and local
 * constraints, results, forecasts, prices, average prices, swing), flags that decide whether some
 * choices can be changed or shown, flags saying whether changes exist, a price saving mode and a
 * price list. Every setter returns at once when the value is unchanged and otherwise stores it and
 * raises PropertyChanged with the property's name, so a data-bound dialog sees each real change
 * exactly once. No setter changes any other property, so rules linking these flags are left to
 * whoever sets them.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Bestmix.Domain.Dtos.Multiblend.Dialogs
{
    public class RecipeMultiblendSaveDialogResult : INotifyPropertyChanged
    {
        #region FIELDS
        private bool saveGlobalConstraints;
        private bool saveResults;
        private bool saveLocalConstraints;
        private bool saveForecasts;
        private bool savePrices;
        private bool canChangeLocalConstraintSaving;
        private bool showSwing;
        private bool hasLocalConstraintChanges;
        private bool hasPriceChanges;
        private BestmixPriceSaving bestmixPriceSaving;
        private bool showReasonForChange;
        private bool isSaveAveragePricesEnabled;
        private bool saveAveragePrices;
        private bool saveSwing;
        private bool hasSwingChanges;
        private bool canChangeSwingSaving;
        private ListIngredientPricelist pricelist;
        #endregion

        /// <summary>
        /// The field: target puts NonSerialized on the event's backing field, so serializing this
        /// object leaves out the handlers attached by the dialog.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public RecipeMultiblendSaveDialogResult()
        {
            // All six flags already default to false, so each setter hits its equality check and
            // returns without raising an event; the remaining flags, BestmixPriceSaving and
            // Pricelist keep their type defaults.
            SaveGlobalConstraints = false;
            SaveResults = false;
            SaveLocalConstraints = false;
            SaveForecasts = false;
            SavePrices = false;
            SaveAveragePrices = false;
        }

        public bool SaveGlobalConstraints
        {
            get { return saveGlobalConstraints; }
            set
            {
                if (saveGlobalConstraints == value)
                {
                    return;
                }
                saveGlobalConstraints = value;
                OnPropertyChanged();
            }
        }

        public bool SaveResults
        {
            get { return saveResults; }
            set
            {
                if (saveResults == value)
                {
                    return;
                }
                saveResults = value;
                OnPropertyChanged();
            }
        }

        public bool SaveLocalConstraints
        {
            get { return saveLocalConstraints; }
            set
            {
                if (saveLocalConstraints == value)
                {
                    return;
                }
                saveLocalConstraints = value;
                OnPropertyChanged();
            }
        }

        public bool SaveForecasts
        {
            get { return saveForecasts; }
            set
            {
                if (saveForecasts == value)
                {
                    return;
                }
                saveForecasts = value;
                OnPropertyChanged();
            }
        }

        public bool SavePrices
        {
            get { return savePrices; }
            set
            {
                if (savePrices == value)
                {
                    return;
                }
                savePrices = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only stored here; SaveLocalConstraints can still be set to true or false whatever this
        /// flag holds.
        /// </summary>
        public bool CanChangeLocalConstraintSaving
        {
            get { return canChangeLocalConstraintSaving; }
            set
            {
                if (canChangeLocalConstraintSaving == value)
                {
                    return;
                }
                canChangeLocalConstraintSaving = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only stored here; it is separate from SaveSwing and CanChangeSwingSaving and changes
        /// neither.
        /// </summary>
        public bool ShowSwing
        {
            get { return showSwing; }
            set
            {
                if (showSwing == value)
                {
                    return;
                }
                showSwing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Records whether local constraints were changed; setting it leaves SaveLocalConstraints
        /// untouched, so the two can disagree until the caller aligns them.
        /// </summary>
        public bool HasLocalConstraintChanges
        {
            get { return hasLocalConstraintChanges; }
            set
            {
                if (hasLocalConstraintChanges == value)
                {
                    return;
                }
                hasLocalConstraintChanges = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Like HasLocalConstraintChanges, this only records state; SavePrices is not switched with
        /// it.
        /// </summary>
        public bool HasPriceChanges
        {
            get { return hasPriceChanges; }
            set
            {
                if (hasPriceChanges == value)
                {
                    return;
                }
                hasPriceChanges = value;
                OnPropertyChanged();
            }
        }

        public BestmixPriceSaving BestmixPriceSaving
        {
            get { return bestmixPriceSaving; }
            set
            {
                // Object.Equals handles null on either side and otherwise uses the type's own
                // Equals, so the event fires only when the two values are not equal by that test.
                if (Object.Equals(bestmixPriceSaving, value))
                {
                    return;
                }
                bestmixPriceSaving = value;
                OnPropertyChanged();
            }
        }

        public bool ShowReasonForChange
        {
            get { return showReasonForChange; }
            set
            {
                if (showReasonForChange == value)
                {
                    return;
                }
                showReasonForChange = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kept separate from SaveAveragePrices; turning this off does not clear SaveAveragePrices,
        /// so the caller must check both before saving average prices.
        /// </summary>
        public bool IsSaveAveragePricesEnabled
        {
            get { return isSaveAveragePricesEnabled; }
            set
            {
                if (isSaveAveragePricesEnabled == value)
                {
                    return;
                }
                isSaveAveragePricesEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool SaveAveragePrices
        {
            get { return saveAveragePrices; }
            set
            {
                if (saveAveragePrices == value)
                {
                    return;
                }
                saveAveragePrices = value;
                OnPropertyChanged();
            }
        }

        #region SWING
        /// <summary>
        /// SaveSwing, HasSwingChanges and CanChangeSwingSaving match the local constraint trio:
        /// what to save, whether changes exist, and whether the choice may be changed, each stored
        /// on its own.
        /// </summary>
        public bool SaveSwing
        {
            get { return saveSwing; }
            set
            {
                if (saveSwing == value)
                {
                    return;
                }
                saveSwing = value;
                OnPropertyChanged();
            }
        }

        public bool HasSwingChanges
        {
            get { return hasSwingChanges; }
            set
            {
                if (hasSwingChanges == value)
                {
                    return;
                }
                hasSwingChanges = value;
                OnPropertyChanged();
            }
        }

        public bool CanChangeSwingSaving
        {
            get { return canChangeSwingSaving; }
            set
            {
                if (canChangeSwingSaving == value)
                {
                    return;
                }
                canChangeSwingSaving = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region SUBJECTS WITHOUT COMPARE
        /// <summary>
        /// Object.Equals uses the list object's own Equals; if that type does not override it, this
        /// is a reference check, so another instance with the same content still raises the event.
        /// </summary>
        public ListIngredientPricelist Pricelist
        {
            get { return pricelist; }
            set
            {
                if (Object.Equals(pricelist, value))
                {
                    return;
                }
                pricelist = value;
                OnPropertyChanged();
            }
        }
        #endregion SUBJECTS WITHOUT COMPARE

        /// <summary>
        /// Copies the event to a local before the null check so a handler removed in between cannot
        /// cause a null reference; CallerMemberName supplies the setter's property name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

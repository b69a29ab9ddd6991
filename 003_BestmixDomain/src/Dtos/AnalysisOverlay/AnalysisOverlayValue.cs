/*
 * Holds one overlay cell of an analysis row: an optional value on dry matter and one on product,
 * each with its own AnalysisOverlayMode, plus display decimals, a read-only flag and whether a
 * stored value exists. Every setter returns early when the new value equals the current one.
 * Otherwise it stores the value and raises a change notification for that property, so repeated
 * assignments stay silent. AnalysisOverlayRow.HasPersistedValue reads the HasPersistedValue flag
 * of each of these cells.
 */
namespace Bestmix.Domain.Dtos.AnalysisOverlay
{
    using System;
    using System.Runtime.CompilerServices;
    using Norrorel.Framework.Core;
    using Enums;

    public class AnalysisOverlayValue : OverwritableObject
    {
        /// <summary>
        /// Within this class these fields are written only through their setters, which keeps every
        /// change paired with a notification.
        /// </summary>
        private bool hasPersistedValue;
        private double? currentValueOnDryMatter;
        private AnalysisOverlayMode overlayModeOnDryMatter;
        private double? currentValueOnProduct;
        private AnalysisOverlayMode overlayModeOnProduct;
        private int numberOfDecimals;
        private bool isReadonly;

        public bool HasPersistedValue
        {
            get => this.hasPersistedValue;
            set
            {
                if (this.hasPersistedValue == value) { return; }

                this.hasPersistedValue = value;
                this.NotifyOfPropertyChange();
            }
        }

        public double? CurrentValueOnDryMatter
        {
            get => this.currentValueOnDryMatter;
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus any number as
                // different. Doubles compare exactly, so a change from 1.0 to 1.0000001 still
                // notifies.
                if (Nullable.Equals(this.currentValueOnDryMatter, value)) return;
                this.currentValueOnDryMatter = value;
                this.NotifyOfPropertyChange();
            }
        }

        public AnalysisOverlayMode OverlayModeOnDryMatter
        {
            get => this.overlayModeOnDryMatter;
            set
            {
                if (this.overlayModeOnDryMatter == value) return;
                this.overlayModeOnDryMatter = value;
                this.NotifyOfPropertyChange();
            }
        }

        public double? CurrentValueOnProduct
        {
            get => this.currentValueOnProduct;
            set
            {
                // Uses the same null-aware exact comparison as the dry-matter value.
                if (Nullable.Equals(this.currentValueOnProduct, value)) return;
                this.currentValueOnProduct = value;
                this.NotifyOfPropertyChange();
            }
        }

        public AnalysisOverlayMode OverlayModeOnProduct
        {
            get => this.overlayModeOnProduct;
            set
            {
                if (this.overlayModeOnProduct == value) return;
                this.overlayModeOnProduct = value;
                this.NotifyOfPropertyChange();
            }
        }

        public int NumberOfDecimals
        {
            get => this.numberOfDecimals;
            set
            {
                if (this.numberOfDecimals == value) { return; }

                this.numberOfDecimals = value;
                this.NotifyOfPropertyChange();
            }
        }

        public bool IsReadonly
        {
            get => this.isReadonly;
            set
            {
                if (this.isReadonly == value) { return; }

                this.isReadonly = value;
                this.NotifyOfPropertyChange();
            }
        }
    }
}

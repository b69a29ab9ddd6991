/*
 * Holds the state passed between the create-labels wizard pages: the recipe entity fixed at
 * construction, the label type, preview labels, compliance records and progress flags. Only Entity
 * has no setter; the lists stay null until a page assigns them.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateLabels
{
    public class SharedCreateLabels : ISharedCreateLabels
    {
        #region Construct
        public SharedCreateLabels(RecipeBase entity, CreateLabelType createLabelType)
        {
            Entity = entity;
            CreateLabelType = createLabelType;
        }

        #endregion

        #region Properties
        public bool HasPendingChanges { get; set; }

        public RecipeBase Entity { get; }

        public List<IPreviewLabel> Labels { get; set; }
        /// <summary>
        /// The product selection page sets this when it registers the compliance check page and
        /// clears it when it removes that page, so the flag matches the wizard's pages.
        /// </summary>
        public bool HasComplianceStep { get; set; }
        public List<ProductComplianceRecord> ProductComplianceRecords { get; set; }
        public bool ComplianceIsInitialized { get; set; }
        public bool SelfReferencingLoopDetected { get; set; }
        public bool CanSendProductCommunications { get; set; }

        public CreateLabelType CreateLabelType { get; set; }
        #endregion
    }
}

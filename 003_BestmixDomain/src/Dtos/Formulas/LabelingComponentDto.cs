/*
 * Bindable labeling settings for one component: a required declaration set id, an optional
 * alternative set id, two flags, a usage flag and three QUID-related strings. Every setter returns
 * early when the value is unchanged, so change notification fires only on a real change. The two
 * id setters also notify the matching list-object property, because DeclarationSet and
 * AlternativeSet are looked up from the current id through the base class's GetListObject. Those
 * looked-up properties are kept out of JSON, so only the ids are serialized.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class LabelingComponentDto : OverwritableObjectWithListObjects
    {
        /// <summary>
        /// Non-nullable, so a new instance starts at 0 until a real declaration set id is assigned.
        /// </summary>
        private int declarationSetId;
        private int? alternativeSetId;
        private bool splitCategory;
        private bool printValue;
        private string quidRuleDisplayValue;

        private string declareAs;
        private bool useForOptimization;
        private string quidRule;

        public int DeclarationSetId
        {
            get { return this.declarationSetId; }
            set
            {
                if (this.declarationSetId == value)
                    return;

                this.declarationSetId = value;
                // DeclarationSet is looked up from this id on every read, so it must be announced
                // as changed together with the id.
                this.NotifyOfPropertyChange("DeclarationSet");
                this.NotifyOfPropertyChange("DeclarationSetId");
            }
        }

        /// <summary>
        /// Resolved from DeclarationSetId on every read and never stored, so it always follows the
        /// current id.
        /// </summary>
        [JsonIgnore]
        public ListDeclarationSet DeclarationSet
        {
            get
            {
                return GetListObject<ListDeclarationSet>(this.DeclarationSetId);
            }
        }

        public int? AlternativeSetId
        {
            get { return this.alternativeSetId; }
            set
            {
                // Nullable comparison: setting null over null counts as equal and raises nothing.
                if (this.alternativeSetId == value)
                    return;

                this.alternativeSetId = value;
                this.NotifyOfPropertyChange("AlternativeSet");
                this.NotifyOfPropertyChange("AlternativeSetId");
            }
        }

        [JsonIgnore]
        public ListAlternativeSet AlternativeSet
        {
            get
            {
                // A null AlternativeSetId is passed straight to the lookup.
                return GetListObject<ListAlternativeSet>(this.AlternativeSetId);
            }
        }

        public bool SplitCategory
        {
            get { return this.splitCategory; }
            set
            {
                if (this.splitCategory == value)
                    return;

                this.splitCategory = value;
                this.NotifyOfPropertyChange("SplitCategory");
            }
        }

        public bool PrintValue
        {
            get { return this.printValue; }
            set
            {
                if (this.printValue == value)
                    return;

                this.printValue = value;
                this.NotifyOfPropertyChange("PrintValue");
            }
        }

        public string QuidRuleDisplayValue
        {
            get { return this.quidRuleDisplayValue; }
            set
            {
                // Case-insensitive check: changing "abc" to "ABC" is treated as no change, so the
                // stored value keeps its old casing and no event fires.
                if (string.Equals(this.quidRuleDisplayValue, value, StringComparison.OrdinalIgnoreCase))
                    return;

                this.quidRuleDisplayValue = value;
                this.NotifyOfPropertyChange("QuidRuleDisplayValue");
            }
        }

        public string DeclareAs
        {
            get { return this.declareAs; }
            set
            {
                // Same case-insensitive guard as QuidRuleDisplayValue, so a change in casing alone
                // is dropped.
                if (string.Equals(this.declareAs, value, StringComparison.OrdinalIgnoreCase))
                    return;

                this.declareAs = value;
                this.NotifyOfPropertyChange("DeclareAs");
            }
        }

        public bool UseForOptimization
        {
            get { return this.useForOptimization; }
            set
            {
                if (this.useForOptimization == value)
                    return;

                this.useForOptimization = value;
                this.NotifyOfPropertyChange("UseForOptimization");
            }
        }

        public string QuidRule
        {
            get { return this.quidRule; }
            set
            {
                // Same case-insensitive guard, so a change in casing alone is dropped.
                if (string.Equals(this.quidRule, value, StringComparison.OrdinalIgnoreCase))
                    return;

                this.quidRule = value;
                this.NotifyOfPropertyChange("QuidRule");
            }
        }
    }
}

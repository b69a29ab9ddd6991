/*
 * Describes one constraint that the solver reported as infeasible for a formula, identified by
 * formula type name plus id and optionally redirected to a product by ProductIdOverrule.
 * FormulaType, FormulaTypedId, Formula, Version and Constraint are computed on each read from the
 * stored fields and are excluded from JSON. For that reason each setter also notifies the computed
 * properties that depend on it, so bound views refresh Formula and Version when Id,
 * FormulaTypeName or ProductIdOverrule change.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Newtonsoft.Json;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos {

    public class FormulaInfeasibleConstraintRow : OverwritableObjectWithListObjects {
        private int _id;
        private string _formulaTypeName;
        private int? _productIdOverrule;
        private string _constraintName;
        private string _constraintDetailInfo;
        private RelaxType _relaxType;
        private string _domainKeyConstraint;
        private bool _subOptimal;
        public FormulaInfeasibleConstraintRow() {
        }

        /// <summary>
        /// Splits the typed id into its type name and numeric id, then sets the remaining fields
        /// through their setters so each change notification fires.
        /// </summary>
        public FormulaInfeasibleConstraintRow(NorrorelTypedId formulaTypedId,
                                              string constraintName, string constraintDetailInfo,
                                              RelaxType relaxType, string domainKeyConstraint, bool subOptimal) {
            FormulaTypeName = formulaTypedId.DomainTypeName;
            Id = formulaTypedId.Id;
            ConstraintName = constraintName;
            ConstraintDetailInfo = constraintDetailInfo;
            RelaxType = relaxType;
            DomainKeyConstraint = domainKeyConstraint;
            SubOptimal = subOptimal;
        }

        public int Id {
            get => _id;
            // Id feeds FormulaTypedId, Formula and Version, so all three are notified along with
            // Id itself.
            set {
                if (_id == value)
                    return;

                _id = value;
                NotifyOfPropertyChange("FormulaTypedId");
                NotifyOfPropertyChange("Formula");
                NotifyOfPropertyChange("Version");
                NotifyOfPropertyChange("Id");
            }
        }

        [EnumNameField("FormulaType")]
        public string FormulaTypeName {
            get => _formulaTypeName;
            // A new type name changes how FormulaType is looked up and therefore which list object
            // Formula and Version resolve to.
            set {
                if (string.Equals(_formulaTypeName, value))
                    return;

                _formulaTypeName = value;
                NotifyOfPropertyChange("FormulaType");
                NotifyOfPropertyChange("Formula");
                NotifyOfPropertyChange("Version");
                NotifyOfPropertyChange("FormulaTypedId");
                NotifyOfPropertyChange("FormulaTypeName");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType FormulaType => NorrorelDomainType.GetByName(FormulaTypeName);

        /// <summary>
        /// Rebuilt from FormulaTypeName and Id on every read, so it always matches those two
        /// fields.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(FormulaTypeName, this.Id);

        public int? ProductIdOverrule {
            get => _productIdOverrule;
            // ProductIdOverrule is not part of FormulaTypedId; it only changes which object
            // Formula returns, hence Formula and Version are notified.
            set {
                if (_productIdOverrule == value)
                    return;

                _productIdOverrule = value;
                NotifyOfPropertyChange("Formula");
                NotifyOfPropertyChange("Version");
                NotifyOfPropertyChange("ProductIdOverrule");
            }
        }

        [JsonIgnore]
        public IListMaterial? Formula {
            get {
                IListObject listObject;
                // Without an override the lookup uses the list-object type of FormulaType and this
                // Id; with one, it fetches a ListProduct by the override id and ignores
                // FormulaType and Id. The as-cast returns null when the found object is not an
                // IListMaterial.
                if (!this.ProductIdOverrule.HasValue) {
                    listObject = this.GetListObject(this.FormulaType.ListObjectType, this.Id);
                } else {
                    listObject = GetListObject<ListProduct>(this.ProductIdOverrule.Value, true);
                }

                return listObject as IListMaterial;
            }
        }

        [JsonIgnore]
        public int? Version {
            get {
                // Requires Formula to resolve to an object implementing IHasVersion, since its
                // Version is read directly.
                int? nullable = new int?(((IHasVersion)Formula).Version);
                int? nullable2 = nullable;
                int num = 0;
                // A version of 0 on a production-order type falls back to the production order's
                // ProductVersion: Version 0 with a production-order type name returns the
                // ProductVersion of the ListProductionOrder with this Id, while Version 3 is
                // returned as is.
                if (nullable2.GetValueOrDefault() == num && nullable2.HasValue && DomainTypeHelper.IsProductionOrder(FormulaTypeName)) {
                    nullable = GetListObject<ListProductionOrder>(this.Id, true).ProductVersion;
                }
                return nullable;
            }
        }

        public string ConstraintName {
            get => _constraintName;
            set {
                if (string.Equals(_constraintName, value))
                    return;

                _constraintName = value;
                // Constraint is built by NorrorelTranslateToken.FromCode from this name on each
                // read, so it is notified whenever the name changes.
                NotifyOfPropertyChange("Constraint");
                NotifyOfPropertyChange("ConstraintName");
            }
        }

        [JsonIgnore]
        public NorrorelTranslateToken Constraint => NorrorelTranslateToken.FromCode(ConstraintName);

        public string ConstraintDetailInfo {
            get => _constraintDetailInfo;
            set {
                if (string.Equals(_constraintDetailInfo, value))
                    return;

                _constraintDetailInfo = value;
                NotifyOfPropertyChange("ConstraintDetailInfo");
            }
        }

        public RelaxType RelaxType {
            get => _relaxType;
            set {
                if (_relaxType == value)
                    return;

                _relaxType = value;
                NotifyOfPropertyChange("RelaxType");
            }
        }

        public string DomainKeyConstraint {
            get => _domainKeyConstraint;
            set {
                if (string.Equals(this._domainKeyConstraint, value))
                    return;

                _domainKeyConstraint = value;
                NotifyOfPropertyChange("DomainKeyConstraint");
            }
        }

        public bool SubOptimal {
            get => _subOptimal;
            set {
                if (_subOptimal == value)
                    return;

                _subOptimal = value;
                NotifyOfPropertyChange("SubOptimal");
            }
        }
    }
}

using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;

/// <summary>
/// One material's constraint within one ration during a batch change of composition. Edits are
/// detected by comparing the current constraint fields against OriginalConstraintSnapshot, so the
/// snapshot must be produced the same way HasChanges builds its JSON.
/// </summary>
public class BatchProcessingRationChangeCompositionPerMaterialRow : OverwritableObjectWithListObjects, IRationChangeCompositionRow, IFormulaChangeCompositionRow, IHasConstraintTypes, IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>, IHasTranslatedConsolidatedConstraintType<BestmixFormulaConsolidatedMaterialConstraintType>, IHasImage, IHasPushPullFrameworkVisualMinMaxLowerUpperLimit
{
    #region DomainKeyFieldAttribute

    private int mtk;

    [DomainKeyField(1)]
    public int MaterialId
    {
        get
        {
            return mtk;
        }

        set
        {
            if (mtk == value)
            {
                return;
            }

            mtk = value;
            // DomainKey, MaterialTypedId, Material and Image are all computed from this id, so
            // bindings on them are refreshed here as well.
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("MaterialTypedId");
            NotifyOfPropertyChange("Material");
            NotifyOfPropertyChange("Image");
            NotifyOfPropertyChange("MaterialId");
        }
    }
    private string mtl;

    public string MaterialTypeName
    {
        get
        {
            return mtl;
        }

        set
        {
            // Ordinal comparison: a change in letter case alone still counts as a new type name
            // and raises notifications.
            if (string.Equals(mtl, value, StringComparison.Ordinal))
            {
                return;
            }

            mtl = value;
            // MaterialType is looked up by this name, so the type, the material, its image and the
            // key all change with it.
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("MaterialType");
            NotifyOfPropertyChange("Material");
            NotifyOfPropertyChange("Image");
            NotifyOfPropertyChange("MaterialTypedId");
            NotifyOfPropertyChange("MaterialTypeName");
        }
    }
    private int mtm;

    public int FormulaId
    {
        get
        {
            return mtm;
        }

        set
        {
            if (mtm == value)
            {
                return;
            }

            mtm = value;
            NotifyOfPropertyChange("DomainKey");
            NotifyOfPropertyChange("Ration");
            NotifyOfPropertyChange("FormulaId");
        }
    }
    /// <summary>
    /// Composed from material id, material type name and formula id; changing any of the three
    /// changes the key, which is why each setter raises "DomainKey".
    /// </summary>
    public string DomainKey
    {
        get
        {
            return CreateDomainKey(MaterialId, MaterialTypeName, FormulaId);
        }
    }
    #endregion

    [JsonIgnore]
    public ListRation Ration
    {
        get
        {
            // Resolved on every read from FormulaId rather than stored, so it follows FormulaId
            // changes without extra state.
            return GetListObject<ListRation>(FormulaId);
        }
    }
    [JsonIgnore]
    public NorrorelDomainType MaterialType
    {
        get
        {
            return NorrorelDomainType.GetByName(MaterialTypeName);
        }
    }
    [JsonIgnore]
    public NorrorelTypedId MaterialTypedId
    {
        get
        {
            return NorrorelTypedId.Create(MaterialTypeName, MaterialId);
        }
    }
    [JsonIgnore]
    public IMaterial Material
    {
        get
        {
            // The "as" cast gives null when the looked-up list object is not an IMaterial.
            return GetListObject(MaterialType, MaterialId) as IMaterial;
        }
    }

    private string mtn;

    [JsonIgnore]
    public string AlternateChangeCompositionResultName
    {
        get
        {
            return mtn;
        }

        set
        {
            if (string.Equals(mtn, value, StringComparison.Ordinal))
            {
                return;
            }

            mtn = value;
            NotifyOfPropertyChange("AlternateChangeCompositionResultName");
        }
    }

    private string mto;

    [JsonIgnore]
    public string ChangeCompositionResultName
    {
        get
        {
            return mto;
        }

        set
        {
            if (string.Equals(mto, value, StringComparison.Ordinal))
            {
                return;
            }

            mto = value;
            NotifyOfPropertyChange("ChangeCompositionResult");
            NotifyOfPropertyChange("ChangeCompositionResultName");
        }
    }
    [JsonIgnore]
    public BestmixChangeCompositionResult ChangeCompositionResult
    {
        get
        {
            return NorrorelEnum.GetByName<BestmixChangeCompositionResult>(ChangeCompositionResultName);
        }
    }

    private string mtp;
    public string PossibleConstraintTypesFilterValue
    {
        get
        {
            return mtp;
        }

        set
        {
            if (string.Equals(mtp, value, StringComparison.Ordinal))
            {
                return;
            }

            mtp = value;
            NotifyOfPropertyChange("PossibleConstraintTypesFilterValue");
        }
    }

    private string mtq;
    public string TranslatedEnumKey
    {
        get
        {
            return mtq;
        }

        set
        {
            if (string.Equals(mtq, value, StringComparison.Ordinal))
            {
                return;
            }

            mtq = value;
            // Both translated properties are resolved through this key, so both must be refreshed
            // when it changes.
            NotifyOfPropertyChange("TranslatedConstraintType");
            NotifyOfPropertyChange("TranslatedConsolidatedConstraintType");
            NotifyOfPropertyChange("TranslatedEnumKey");
        }
    }

    [JsonIgnore]
    public BestmixFormulaMaterialConstraintType TranslatedConstraintType
    {
        get
        {
            return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, ConstraintTypeName);
        }
        set
        {
            // Compares against the translated value currently resolved, not a stored field; only
            // the name is kept, so the getter resolves it again through TranslatedEnumKey.
            if (Equals(TranslatedConstraintType, value))
            {
                return;
            }

            // Assigning null clears the name. The ConstraintTypeName setter already raises this
            // notification, so it is raised twice.
            ConstraintTypeName = value?.Name;
            NotifyOfPropertyChange("TranslatedConstraintType");
        }
    }
    [JsonIgnore]
    public BestmixFormulaConsolidatedMaterialConstraintType TranslatedConsolidatedConstraintType
    {
        get
        {
            return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintType(TranslatedEnumKey, ConsolidatedConstraintTypeName);
        }
        set
        {
            if (Equals(TranslatedConsolidatedConstraintType, value))
            {
                return;
            }

            ConsolidatedConstraintTypeName = value?.Name;
            NotifyOfPropertyChange("TranslatedConsolidatedConstraintType");
        }
    }

    private List<BestmixFormulaMaterialConstraintType> mtr;

    [JsonIgnore]
    public List<BestmixFormulaMaterialConstraintType> ConstraintTypes
    {
        get
        {
            return mtr;
        }

        set
        {
            // Reference equality: putting the same list instance back after changing its contents
            // raises no notification.
            if (Equals(mtr, value))
            {
                return;
            }

            mtr = value;
            NotifyOfPropertyChange("ConstraintTypes");
        }
    }

    private List<BestmixFormulaConsolidatedMaterialConstraintType> mts;

    [JsonIgnore]
    public List<BestmixFormulaConsolidatedMaterialConstraintType> ConsolidatedConstraintTypes
    {
        get
        {
            return mts;
        }

        set
        {
            if (Equals(mts, value))
            {
                return;
            }

            mts = value;
            NotifyOfPropertyChange("ConsolidatedConstraintTypes");
        }
    }

    private bool mtt;
    public bool TakeOverAmount
    {
        get
        {
            return mtt;
        }

        set
        {
            if (mtt == value)
            {
                return;
            }

            mtt = value;
            NotifyOfPropertyChange("TakeOverAmount");
        }
    }

    private string mtu;

    public string ConstraintTypeName
    {
        get
        {
            return mtu;
        }

        set
        {
            if (string.Equals(mtu, value, StringComparison.Ordinal))
            {
                return;
            }

            mtu = value;
            NotifyOfPropertyChange("TranslatedConstraintType");
            // The type name is part of the snapshot compared in HasChanges, so that flag may flip.
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("ConstraintTypeName");
        }
    }

    private string mtv;

    public string ConsolidatedConstraintTypeName
    {
        get
        {
            return mtv;
        }

        set
        {
            if (string.Equals(mtv, value, StringComparison.Ordinal))
            {
                return;
            }

            mtv = value;
            NotifyOfPropertyChange("TranslatedConsolidatedConstraintType");
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("ConsolidatedConstraintTypeName");
        }
    }

    private bool mtw;

    public bool Use
    {
        get
        {
            return mtw;
        }

        set
        {
            if (mtw == value)
            {
                return;
            }

            mtw = value;
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("Use");
        }
    }

    private double? mtx;

    public double? VisualMinimum
    {
        get
        {
            return mtx;
        }

        set
        {
            // Nullable Equals treats two nulls as equal, so null to null raises nothing, while
            // null to 0 counts as a change.
            if (mtx.Equals(value))
            {
                return;
            }

            mtx = value;
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("VisualMinimum");
        }
    }

    private double? mty;

    public double? VisualMaximum
    {
        get
        {
            return mty;
        }

        set
        {
            if (mty.Equals(value))
            {
                return;
            }

            mty = value;
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("VisualMaximum");
        }
    }

    private double? mtz;

    public double? VisualLowerLimit
    {
        get
        {
            return mtz;
        }

        set
        {
            if (mtz.Equals(value))
            {
                return;
            }

            mtz = value;
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("VisualLowerLimit");
        }
    }

    private double? mua;

    public double? VisualUpperLimit
    {
        get
        {
            return mua;
        }

        set
        {
            if (mua.Equals(value))
            {
                return;
            }

            mua = value;
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("VisualUpperLimit");
        }
    }

    private double? mub;

    public double? VisualRootMinimum
    {
        get
        {
            return mub;
        }

        set
        {
            if (mub.Equals(value))
            {
                return;
            }

            mub = value;
            // Unlike the visual limits, the root values are not in the compared snapshot and never
            // affect HasChanges.
            NotifyOfPropertyChange("VisualRootMinimum");
        }
    }

    private double? muc;

    public double? VisualRootMaximum
    {
        get
        {
            return muc;
        }

        set
        {
            if (muc.Equals(value))
            {
                return;
            }

            muc = value;
            NotifyOfPropertyChange("VisualRootMaximum");
        }
    }

    [JsonIgnore]
    public NorrorelImage Image
    {
        get
        {
            return FormulaMaterialImageHelper.GetFormulaChangeCompositionProcessingRowImage(Material);
        }
    }

    private string mud;

    [JsonIgnore]
    public string OriginalConstraintSnapshot
    {
        get
        {
            return mud;
        }

        set
        {
            if (string.Equals(mud, value, StringComparison.Ordinal))
            {
                return;
            }

            mud = value;
            // A new baseline can flip HasChanges without any field being edited.
            NotifyOfPropertyChange("HasChanges");
            NotifyOfPropertyChange("OriginalConstraintSnapshot");
        }
    }

    [JsonIgnore]
    public bool HasChanges
    {
        get
        {
            // Only type names, Use and the four visual limits are compared. Image, TakeOverAmount,
            // root values and result names are left out.
            var constraintSnapshot = new ConstraintSnapshot()
            {
                ConstraintTypeName = ConstraintTypeName,
                ConsolidatedConstraintTypeName = ConsolidatedConstraintTypeName,
                Use = Use,
                VisualMinimum = VisualMinimum,
                VisualMaximum = VisualMaximum,
                VisualLowerLimit = VisualLowerLimit,
                VisualUpperLimit = VisualUpperLimit
            };

            // Plain string comparison of JSON: the stored snapshot must match the serializer's
            // exact output, including property order and number formatting, or the row reports
            // changes when none were made. A null snapshot always differs, so the row reads as
            // changed.
            return OriginalConstraintSnapshot != constraintSnapshot.ToJson();
        }
    }

    private bool mue;

    public bool IsTargetNotValid
    {
        get
        {
            return mue;
        }

        set
        {
            if (mue == value)
            {
                return;
            }

            mue = value;
            NotifyOfPropertyChange("IsTargetNotValid");
        }
    }

    private bool muf;

    public bool IsReadOnly
    {
        get
        {
            return muf;
        }

        set
        {
            if (muf == value)
            {
                return;
            }

            muf = value;
            NotifyOfPropertyChange("IsReadOnly");
        }
    }
}

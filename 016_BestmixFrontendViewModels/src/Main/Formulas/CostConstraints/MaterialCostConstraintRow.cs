/*
 * Wraps one material constraint of a formula and the cost-constraint settings the user edits for
 * it as a bindable row. The constructor copies the four visual bounds and the Use flag from an
 * optional MaterialCostConstraint. The descriptive values (image, descriptions, customer, status,
 * site, version) are not stored; they are computed on each read from MaterialConstraint and its
 * Material. The constraint type is read through a translation tracker keyed by TranslatedEnumKey,
 * so changing the key also raises a change for the type. Every settable property ignores equal
 * values and otherwise raises PropertyChanged with its own name.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;

using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.CostConstraints;

public class MaterialCostConstraintRow : INotifyPropertyChanged
{
      /// <summary>
      /// Used only by Image, which passes it to the image helper together with the constraint and
      /// the material's own image.
      /// </summary>
      private readonly Formula _topLevelFormula;
      private string _TranslatedEnumKey;
      private double? _VisualDeviationMinimum;
      private double? _VisualDeviationMaximum;
      private double? _VisualMaximalCostMinimum;
      private double? _VisualMaximalCostMaximum;
      private bool _Use;

      /// <summary>
      /// costConstraint may be null; then all four visual bounds stay null and Use becomes true.
      /// materialConstraint is not checked, but most derived properties dereference it, so a null
      /// one throws on their first read. The setters raise PropertyChanged here as well, though no
      /// handler can be attached yet.
      /// </summary>
      public MaterialCostConstraintRow(MaterialCostConstraint costConstraint, MaterialConstraint materialConstraint, Formula topLevelFormula)
      {
            _topLevelFormula = topLevelFormula;

            MaterialConstraint = materialConstraint;
            VisualDeviationMinimum = costConstraint?.VisualDeviationMinimum;
            VisualDeviationMaximum = costConstraint?.VisualDeviationMaximum;
            VisualMaximalCostMinimum = costConstraint?.VisualMaximalCostMinimum;
            VisualMaximalCostMaximum = costConstraint?.VisualMaximalCostMaximum;
            Use = costConstraint?.Use ?? true;
      }

      public event PropertyChangedEventHandler PropertyChanged;

      public MaterialConstraint MaterialConstraint { get; }

      /// <summary>
      /// The forwarding properties below read through MaterialConstraint on every access, so they
      /// reflect later changes to it, but they raise no PropertyChanged of their own.
      /// </summary>
      public NorrorelTypedId MaterialTypedId => MaterialConstraint.MaterialTypedId;

      public NorrorelImage Image => FormulaMaterialImageHelper.GetImage(MaterialConstraint, _topLevelFormula, Material.Image);

      public IMaterial Material => MaterialConstraint.Material;

      public string MaterialDescription => FormulaMaterialDescriptionHelper.GetDescription(MaterialConstraint, null);

      public string MaterialExtendedDescription => Material.ExtendedDescriptionText;

      /// <summary>
      /// Soft cast: yields null for a material that does not implement
      /// IHasCustomer, like the soft casts below.
      /// </summary>
      public string Customer => (Material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;

      public string Status => (Material as IHasStatus)?.Status?.DescriptionOrNoDescription;

      public string Site => (Material as IHasSite)?.Site?.DescriptionOrNoDescription;

      public int? Version => (Material as IHasVersion)?.DisplayVersion; 
      
      /// <summary>
      /// JsonIgnore keeps this derived value out of Newtonsoft.Json serialization; it is rebuilt
      /// from TranslatedEnumKey and the constraint's type name.
      /// </summary>
      [JsonIgnore]
      public BestmixFormulaMaterialConstraintType TranslatedConstraintType
            {
                  // A null ConstraintType passes a null name to the tracker.
                  get => FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, MaterialConstraint.ConstraintType?.Name);

                  set
                  {
                        // Compares against the translated value the getter returns, not the raw
                        // ConstraintType, so assigning the type already shown raises nothing.
                        if (Equals(TranslatedConstraintType, value) == true)
                        {
                              return;
                        }

                        // Writes straight through to the shared MaterialConstraint, so anything
                        // else holding that object sees the change.
                        MaterialConstraint.ConstraintType = value;
                        OnPropertyChanged(nameof(TranslatedConstraintType));
                  }
            }

            public string TranslatedEnumKey
            {
                  get => _TranslatedEnumKey;

                  set
                  {
                        // Ordinal comparison is case-sensitive: changing the key from "a" to "A"
                        // counts as a change and raises both events.
                        if (string.Equals(_TranslatedEnumKey, value, StringComparison.Ordinal) == true)
                        {
                              return;
                        }

                        _TranslatedEnumKey = value;

                        // TranslatedConstraintType is raised first because its getter depends on
                        // this key. Both events are raised after the field is written, so handlers
                        // read the new key.
                        OnPropertyChanged(nameof(TranslatedConstraintType));
                        OnPropertyChanged(nameof(TranslatedEnumKey));
                  }
            }

      public double? VisualDeviationMinimum
      {
            get => _VisualDeviationMinimum;
            set
            {
                  // Nullable.Equals treats two nulls as equal and null as unequal to any number.
                  // Setting null over null raises nothing, while setting 0 over null raises a
                  // change.
                  if (Nullable.Equals(_VisualDeviationMinimum, value))
                  {
                        return;
                  }
                  _VisualDeviationMinimum = value;
                  OnPropertyChanged(nameof(VisualDeviationMinimum));
            }
      }

      public double? VisualDeviationMaximum
      {
            get => _VisualDeviationMaximum;
            set
            {
                  if (Nullable.Equals(_VisualDeviationMaximum, value))
                  {
                        return;
                  }
                  _VisualDeviationMaximum = value;
                  OnPropertyChanged(nameof(VisualDeviationMaximum));
            }
      }

      public double? VisualMaximalCostMinimum
      {
            get => _VisualMaximalCostMinimum;
            set
            {
                  if (Nullable.Equals(_VisualMaximalCostMinimum, value))
                  {
                        return;
                  }
                  _VisualMaximalCostMinimum = value;
                  OnPropertyChanged(nameof(VisualMaximalCostMinimum));
            }
      }

      public double? VisualMaximalCostMaximum
      {
            get => _VisualMaximalCostMaximum;
            set
            {
                  if (Nullable.Equals(_VisualMaximalCostMaximum, value))
                  {
                        return;
                  }
                  _VisualMaximalCostMaximum = value;
                  OnPropertyChanged(nameof(VisualMaximalCostMaximum));
            }
      }

      public bool Use
      {
            get => _Use;

            set
            {
                  if (_Use == value)
                  {
                        return;
                  }

                  _Use = value;
                  OnPropertyChanged(nameof(Use));
            }
      }

      /// <summary>
      /// Called with each property name after its backing field has changed; when there are no
      /// subscribers it does nothing.
      /// </summary>
      protected void OnPropertyChanged(string propertyName)
      {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
}

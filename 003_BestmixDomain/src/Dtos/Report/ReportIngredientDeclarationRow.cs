/*
 * Describes how one ingredient appears on a declaration in a report, including its percentage, a
 * processing-aid flag, and allergen and addenda display texts. Its identity is IngredientId paired
 * with the nullable DeclarationIngredientId, which together build DomainKey. Every id has a
 * companion list object that is looked up from it on read and left out of JSON, so each id setter
 * also notifies that companion. Only the two key ids notify DomainKey.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
   public class ReportIngredientDeclarationRow : BlobValue
   {
      private int _ingredientId;
      private int? _declarationIngredientId;
      private int? _declarationCategoryId;
      private double? _percentage;
      private bool? _processing;
      private string _allergensDisplayValue;
      private string _addendaDisplayValue;
      private int? _declarationSetId;

      /// <summary>
      /// Follows the DomainKeyField order, with IngredientId first. A change to either key id
      /// changes this value, which is why both key setters announce it.
      /// </summary>
      public override string DomainKey
          => OverwritableObject.CreateDomainKey(IngredientId, DeclarationIngredientId);
      #region Properties
      [DomainKeyField(1)]
      public int IngredientId
      {
         get => _ingredientId;
         set
         {
            if (_ingredientId != value)
            {
               _ingredientId = value;
               NotifyOfPropertyChange(nameof(DomainKey));
               NotifyOfPropertyChange(nameof(Ingredient));
               NotifyOfPropertyChange(nameof(IngredientId));
            }
         }
      }
      [JsonIgnore]
      public ListIngredient Ingredient
      {
         get => GetListObject<ListIngredient>(IngredientId);
      }

      [DomainKeyField(2)]
      public int? DeclarationIngredientId
      {
         get => _declarationIngredientId;
         set
         {
            // Uses lifted comparison on int?, so changing from a number to null or back counts as
            // a change and notifies. Setting null over null does not.
            if (_declarationIngredientId != value)
            {
               _declarationIngredientId = value;
               NotifyOfPropertyChange(nameof(DomainKey));
               NotifyOfPropertyChange(nameof(DeclarationIngredient));
               NotifyOfPropertyChange(nameof(DeclarationIngredientId));
            }
         }
      }
      [JsonIgnore]
      public ListDeclarationIngredient DeclarationIngredient
      {
         get => GetListObject<ListDeclarationIngredient>(DeclarationIngredientId);
      }

      /// <summary>
      /// Not part of the key, so unlike the two key setters this one leaves DomainKey alone.
      /// </summary>
      public int? DeclarationCategoryId
      {
         get => _declarationCategoryId;
         set
         {
            if (_declarationCategoryId != value)
            {
               _declarationCategoryId = value;
               NotifyOfPropertyChange(nameof(DeclarationCategory));
               NotifyOfPropertyChange(nameof(DeclarationCategoryId));
            }
         }
      }
      [JsonIgnore]
      public ListDeclarationCategory DeclarationCategory
      {
         get => GetListObject<ListDeclarationCategory>(DeclarationCategoryId);
      }

      public double? Percentage
      {
         get => _percentage;
         set
         {
            // Uses exact double comparison, so 12.5 replacing 12.5 raises nothing, while any
            // difference, however small, notifies.
            if (_percentage != value)
            {
               _percentage = value;
               NotifyOfPropertyChange(nameof(Percentage));
            }
         }
      }
      /// <summary>
      /// Backed by _processing. The three states true, false and null are all distinct, so each
      /// switch between them notifies.
      /// </summary>
      public bool? ProcessingAid
      {
         get => _processing;
         set
         {
            if (_processing != value)
            {
               _processing = value;
               NotifyOfPropertyChange(nameof(ProcessingAid));
            }
         }
      }
      public string AllergensDisplayValue
      {
         get => _allergensDisplayValue;
         set
         {
            // String == compares contents, so assigning equal text held in a new instance stays
            // silent. Null and the empty string count as different.
            if (_allergensDisplayValue != value)
            {
               _allergensDisplayValue = value;
               NotifyOfPropertyChange(nameof(AllergensDisplayValue));
            }
         }
      }
      public string AddendaDisplayValue
      {
         get => _addendaDisplayValue;
         set
         {
            if (_addendaDisplayValue != value)
            {
               _addendaDisplayValue = value;
               NotifyOfPropertyChange(nameof(AddendaDisplayValue));
            }
         }
      }
      /// <summary>
      /// Also outside the key; only DeclarationSet and the id itself are notified.
      /// </summary>
      public int? DeclarationSetId
      {
         get => _declarationSetId;
         set
         {
            if (_declarationSetId != value)
            {
               _declarationSetId = value;
               NotifyOfPropertyChange(nameof(DeclarationSet));
               NotifyOfPropertyChange(nameof(DeclarationSetId));
            }
         }
      }
      [JsonIgnore]
      public ListDeclarationSet DeclarationSet
      {
         get => GetListObject<ListDeclarationSet>(DeclarationSetId);
      }
      #endregion
   }
}

/*
 * Represents one stocklist in overview form: code, texts, folder, a customer-description field,
 * audit names and timestamps, and a debug text. Each of these is exposed through a property whose
 * setter notifies only on an actual change. A setter compares the new value with its field; when
 * they are equal it leaves the field alone and sends nothing. Otherwise it stores the value before
 * calling NotifyOfPropertyChanged with a lambda for that property. Text fields use ordinal
 * comparison, timestamps DateTime.Equals.
 */
using System;
using System.Runtime.CompilerServices;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewStocklist : OverviewObject
{
   #region

   private string code;

   public string? Code
   {
      get => code;
      set
      {
         if (string.Equals(code, value, StringComparison.Ordinal))
         {
            return;
         }

         code = value;

         NotifyOfPropertyChanged(() => Code);
      }
   }

   #endregion

   #region

   private string description;

   public string? Description
   {
      get => description;
      set
      {
         if (string.Equals(description, value, StringComparison.Ordinal))
         {
            return;
         }

         description = value;

         NotifyOfPropertyChanged(() => Description);
      }
   }

   #endregion

   #region

   private string extendedDescription;

   public string? ExtendedDescription
   {
      get => extendedDescription;
      set
      {
         if (string.Equals(extendedDescription, value, StringComparison.Ordinal))
         {
            return;
         }

         extendedDescription = value;

         NotifyOfPropertyChanged(() => ExtendedDescription);
      }
   }

   #endregion

   #region

   private string folderDisplayValue;

   public string? FolderDisplayValue
   {
      get => folderDisplayValue;
      set
      {
         if (string.Equals(folderDisplayValue, value, StringComparison.Ordinal))
         {
            return;
         }

         folderDisplayValue = value;

         NotifyOfPropertyChanged(() => FolderDisplayValue);
      }
   }

   #endregion

   #region

   /// <summary>
   /// The setter stores whatever string it is given; no fallback text is produced here, and null or
   /// "" pass through as assigned.
   /// </summary>
   private string customerDescriptionOrNoDescription;

   public string? CustomerDescriptionOrNoDescription
   {
      get => customerDescriptionOrNoDescription;
      set
      {
         // Ordinal comparison makes null against "" a change that notifies, so callers mixing the
         // two for an empty text cause extra notifications.
         if (string.Equals(customerDescriptionOrNoDescription, value, StringComparison.Ordinal))
         {
            return;
         }

         customerDescriptionOrNoDescription = value;

         // Follows the store, so code triggered by this call reads the new text through the
         // getter.
         NotifyOfPropertyChanged(() => CustomerDescriptionOrNoDescription);
      }
   }

   #endregion

   #region

   private string modifiedByUserName;

   public string? ModifiedByUserName
   {
      get => modifiedByUserName;
      set
      {
         if (string.Equals(modifiedByUserName, value, StringComparison.Ordinal))
         {
            return;
         }

         modifiedByUserName = value;

         NotifyOfPropertyChanged(() => ModifiedByUserName);
      }
   }

   #endregion

   #region

   /// <summary>
   /// Defaults to DateTime.MinValue, so assigning that value to a new instance returns early.
   /// </summary>
   private DateTime modifiedOnLocalTime;

   public DateTime ModifiedOnLocalTime
   {
      get => modifiedOnLocalTime;
      set
      {
         // Compares ticks only: setting a Utc value with the same ticks as a stored Local value
         // returns early and keeps the Local Kind.
         if (DateTime.Equals(modifiedOnLocalTime, value))
         {
            return;
         }

         modifiedOnLocalTime = value;

         NotifyOfPropertyChanged(() => ModifiedOnLocalTime);
      }
   }

   #endregion

   #region

   private string createdByUserName;

   public string? CreatedByUserName
   {
      get => createdByUserName;
      set
      {
         if (string.Equals(createdByUserName, value, StringComparison.Ordinal))
         {
            return;
         }

         createdByUserName = value;

         NotifyOfPropertyChanged(() => CreatedByUserName);
      }
   }

   #endregion

   #region

   private DateTime createdOnLocalTime;

   public DateTime CreatedOnLocalTime
   {
      get => createdOnLocalTime;
      set
      {
         if (DateTime.Equals(createdOnLocalTime, value))
         {
            return;
         }

         createdOnLocalTime = value;

         // The lambda ties the notified name to CreatedOnLocalTime, so a rename is caught by the
         // compiler.
         NotifyOfPropertyChanged(() => CreatedOnLocalTime);
      }
   }

   #endregion

   #region

   private string debugValue;

   public string? DebugValue
   {
      get => debugValue;
      set
      {
         // Same ordinal guard, so reassigning identical debug text does nothing.
         if (string.Equals(debugValue, value, StringComparison.Ordinal))
         {
            return;
         }

         debugValue = value;

         NotifyOfPropertyChanged(() => DebugValue);
      }
   }

   #endregion
}

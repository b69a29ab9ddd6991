/*
 * Holds the overview fields of one supplier as properties that notify on change. These are the
 * code, description and extended description, folder display text, who created and last modified
 * it and when, and a debug text. Each setter returns early on an equal value, so repeated
 * assignments cause no notification. Otherwise it stores the value and then calls
 * NotifyOfPropertyChanged with an expression naming the property.
 */
using System;
using System.Runtime.CompilerServices;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewSupplier : OverviewObject
{
   #region

   private string code;

   public string? Code
   {
      get => code;
      set
      {
         // Ordinal and case-sensitive, handling null on either side: null to null returns early,
         // while "x" to "X" notifies.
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

         // Reached only after the guard found a difference and the field was written.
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

         // Written before notifying, so the getter returns the new folder text from then on.
         folderDisplayValue = value;

         NotifyOfPropertyChanged(() => FolderDisplayValue);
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
         // The comparison is exact, so the same user name with different casing counts as a
         // change.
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

   private DateTime modifiedOnLocalTime;

   public DateTime ModifiedOnLocalTime
   {
      get => modifiedOnLocalTime;
      set
      {
         // DateTime.Equals looks at ticks alone. A Local and a Utc value with equal ticks match,
         // so there is no notification and the stored Kind is unchanged.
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

   /// <summary>
   /// Default is DateTime.MinValue, so a first assignment of that value is skipped.
   /// </summary>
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
         if (string.Equals(debugValue, value, StringComparison.Ordinal))
         {
            return;
         }

         debugValue = value;

         // The lambda keeps the name passed to NotifyOfPropertyChanged checked by the compiler
         // against DebugValue.
         NotifyOfPropertyChanged(() => DebugValue);
      }
   }

   #endregion
}

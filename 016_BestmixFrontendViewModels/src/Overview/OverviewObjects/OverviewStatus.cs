/*
 * Keeps one status entry's overview data as properties that notify only on a real change: code,
 * texts, folder, subtype, an optional sequence, audit names and times, and a debug text. Each
 * setter checks equality first and exits early, so reassigning the current value does nothing. On
 * a change it writes the field before calling NotifyOfPropertyChanged. Text properties use ordinal
 * comparison, timestamps DateTime.Equals and the nullable Sequence Nullable.Equals.
 */
using System;
using System.Runtime.CompilerServices;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

public class OverviewStatus : OverviewObject
{
   #region

   /// <summary>
   /// Starts as null, so setting Code to null on a new instance returns early without notifying.
   /// </summary>
   private string code;

   public string? Code
   {
      get => code;
      set
      {
         // Ordinal, so "open" replacing "Open" notifies, while two separate string instances with
         // the same characters do not.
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

   private string domainSubType;

   public string? DomainSubType
   {
      get => domainSubType;
      set
      {
         if (string.Equals(domainSubType, value, StringComparison.Ordinal))
         {
            return;
         }

         domainSubType = value;

         NotifyOfPropertyChanged(() => DomainSubType);
      }
   }

   #endregion

   #region

   /// <summary>
   /// Null is kept apart from 0 here; the two are different values to the setter below.
   /// </summary>
   private int? sequence;

   public int? Sequence
   {
      get => sequence;
      set
      {
         // Nullable.Equals treats two nulls as equal and null versus a number as different. So
         // null to 0 notifies, 5 to 5 returns early, and 5 to null notifies.
         if (Nullable.Equals(sequence, value))
         {
            return;
         }

         // Assigned before the notification so code reached from NotifyOfPropertyChanged that
         // reads Sequence sees the new number.
         sequence = value;

         NotifyOfPropertyChanged(() => Sequence);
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

   private DateTime modifiedOnLocalTime;

   public DateTime ModifiedOnLocalTime
   {
      get => modifiedOnLocalTime;
      set
      {
         // Ticks-only comparison: two timestamps with the same ticks but a different Kind count as
         // equal, so nothing is notified and the old Kind stays.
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

         // Passing a lambda rather than a string keeps the notified name tied to the property at
         // compile time.
         NotifyOfPropertyChanged(() => DebugValue);
      }
   }

   #endregion
}

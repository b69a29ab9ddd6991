/*
 * Backs a Yes/No dialog whose message, optional title and optional image come from the
 * constructor, with a DoNotShowAgain flag the view can bind to. Confirm, Decline and Cancel each
 * write the outcome into DialogResult. Cancel also sets Cancelled, so a caller reads both
 * properties to tell a No answer from an aborted dialog.
 */
#nullable disable

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System.Threading.Tasks;
using System.Windows;
using Bestmix.Frontend.ViewModels.Interfaces.Dialog;

namespace Bestmix.Frontend.ViewModels.Common;

/// <summary>
/// A dialog that can be hidden with 2 buttons: Yes and No
/// Instead of hiding the dialog, you can check the checkbox to never see the dialog again
/// </summary>
public class ShowHideableDialogViewModel : DialogViewModelBase, IShowHideableDialogWrappable
{
      private NorrorelImage _image;
      #region properties

      public NorrorelTranslateToken Message { get; }

      private bool doNotShowAgain;
      public bool DoNotShowAgain
      {
            get => doNotShowAgain;
            set
            {
                  // Returning early on an unchanged value keeps PropertyChanged from firing when
                  // nothing changed; the other setters do the same.
                  if (doNotShowAgain == value) { return; }
                  doNotShowAgain = value;
                  OnPropertyChanged(nameof(DoNotShowAgain));
            }
      }

      public override NorrorelImage Image => _image;

      private Visibility visibility;
      public Visibility Visibility
      {
            get => visibility;
            set
            {
                  if (visibility == value) { return; }
                  visibility = value;
                  OnPropertyChanged(nameof(Visibility));
            }
      }

      private bool dialogResult;
      public bool DialogResult
      {
            get => dialogResult;
            set
            {
                  if (dialogResult == value) { return; }
                  dialogResult = value;
                  OnPropertyChanged(nameof(DialogResult));
            }
      }

      private bool cancelled;
      public bool Cancelled
      {
            get => cancelled;
            set
            {
                  if (cancelled == value) { return; }
                  cancelled = value;
                  OnPropertyChanged(nameof(Cancelled));
            }
      }

      /// <summary>
      /// Fixed to true, so the decline option is always offered.
      /// </summary>
      public bool CanDecline => true;

      private NorrorelTranslateToken? declineOverrideToken;

      public NorrorelTranslateToken? DeclineOverrideToken
      {
            get => declineOverrideToken;
            set
            {
                  // The static Equals treats two nulls as equal, so clearing an already empty
                  // override raises no notification.
                  if (Equals(declineOverrideToken, value)) { return; }
                  declineOverrideToken = value;
                  OnPropertyChanged(nameof(DeclineOverrideToken));
            }
      }

      #endregion

      public ShowHideableDialogViewModel(NorrorelTranslateToken messageToken, NorrorelTranslateToken? titleToken, NorrorelImage image)
      {
            Message = messageToken;
            // A null title becomes the empty token, so DialogTitle is never left null.
            DialogTitle = titleToken ?? NorrorelTranslateToken.Empty;

            _image = image;
            // The image area collapses only for NorrorelImage.None; any other image shows it.
            Visibility = image == NorrorelImage.None ? Visibility.Collapsed : Visibility.Visible;
      }

      #region Confirm/Cancel/Decline dialog

      public override Task<bool> Confirm()
      {
            DialogResult = true;

            // Returns an already completed task whose value is always true.
            return Task.FromResult(DialogResult);
      }

      public void Decline()
      {
            // Cancelled stays as it was, so false with Cancelled false means the user answered No.
            DialogResult = false;
      }

      /// <summary>
      /// Cancel the whole dialog
      /// </summary>
      public override void Cancel()
      {
            DialogResult = false;
            // Needed because Decline also sets DialogResult to false.
            Cancelled = true;
      }

      #endregion
}

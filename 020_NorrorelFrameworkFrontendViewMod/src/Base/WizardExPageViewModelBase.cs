/*
 * Abstract base for wizard page view models that holds page state in properties raising change
 * notifications, plus lists of error and warning tokens. The async hooks UpdateState and Cleanup
 * do nothing by default, and EvaluatePage, OnLeave and OnBeforeTryFinishFast return true, so a
 * subclass overrides only the checks it needs. Cleanup runs at most once: the page's own Cleanup
 * first, then the base cleanup. OnInitialized requires a DisplayToken and uses it as the Header
 * when none was set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Norrorel.Framework.Frontend.ViewModels.Base;

public abstract class WizardExPageViewModelBase : ViewModelBase, IWizardExPageViewModel
{
  /// <summary>
  /// Ensure that the Did... cleanup only occures once
  /// </summary>
  private bool _isCleanedUp;

  #region Functional Properties

  private IWizardExPageContext? _wizard;
  public IWizardExPageContext? Wizard
  {
    get => _wizard;
    set
    {
      _wizard = value;
      // Notification is raised on every assignment, even when the value is unchanged.
      OnPropertyChanged();
    }
  }

  private NorrorelTranslateToken _header;
  public NorrorelTranslateToken Header
  {
    get => _header;
    set
    {
      _header = value;
      OnPropertyChanged();
    }
  }

  private int _pageIndex;
  public int PageIndex
  {
    get => _pageIndex;
    set
    {
      _pageIndex = value;
      OnPropertyChanged();
    }
  }

  private bool _hasPrevious;
  public bool HasPrevious
  {
    get => _hasPrevious;
    set
    {
      _hasPrevious = value;
      OnPropertyChanged();
    }
  }

  private bool _hasNext;
  public bool HasNext
  {
    get => _hasNext;
    set
    {
      _hasNext = value;
      OnPropertyChanged();
    }
  }

  private bool _isCurrentPage;
  public bool IsCurrentPage
  {
    get => _isCurrentPage;
    set
    {
      _isCurrentPage = value;
      OnPropertyChanged();
    }
  }
  private bool _hasPendingChanges;
  public bool HasPendingChanges
  {
    get => _hasPendingChanges;
    set
    {
      _hasPendingChanges = value;
      OnPropertyChanged();
    }
  }
  private bool _isFinisher;
  public bool IsFinisher
  {
    get => _isFinisher;
    set
    {
      _isFinisher = value;
      OnPropertyChanged();
    }
  }

  #endregion

  #region Messaging Properties

  /// <summary>
  /// Both lists are get-only and created once, so callers change their contents rather than
  /// replacing them, and bindings keep pointing at the same instance.
  /// </summary>
  public IList<NorrorelTranslateToken> Errors { get; } = new NorrorelObservableCollection<NorrorelTranslateToken>();
  public IList<NorrorelTranslateToken> Warnings { get; } = new NorrorelObservableCollection<NorrorelTranslateToken>();

  #endregion

  #region Interface implementations

  public virtual Task UpdateState()
  {
    return Task.CompletedTask;
  }

  public virtual Task<bool> EvaluatePage()
  {
    return Task.FromResult(true);
  }

  /// <summary>
  /// Default Guard, allowing the transition to happen
  /// </summary>
  public virtual Task<bool> OnLeave(WizardExPageDirection direction)
  {
    return Task.FromResult(true);
  }

  /// <summary>
  /// Explicit implementation that exposes the base Items collection to INorrorelViewModel callers.
  /// </summary>
  Caliburn.Micro.IObservableCollection<IScreen> INorrorelViewModel.Items => base.Items;

  /// <inheritdoc />
  protected sealed override async Task OnCleanup()
  {
    if (!_isCleanedUp)
    {
      // The flag is set before the awaits, so a second call that arrives while cleanup is still
      // running skips it. If Cleanup throws, the base cleanup is skipped and the flag stays set,
      // so cleanup is not retried.
      _isCleanedUp = true;

      await Cleanup();
      await base.OnCleanup();
    }
  }

  /// <inheritdoc />
  public virtual Task Cleanup()
  {
    return Task.CompletedTask;
  }

  public virtual Task<bool> OnBeforeTryFinishFast()
  {
    return Task.FromResult(true);
  }

  #endregion

  /// <summary>
  /// When initialized, default the Header to the display token
  /// </summary>
  public override Task OnInitialized()
  {
    // This check runs before Header is defaulted, so a page never starts without a display name.
    if (DisplayToken == null)
    {
      throw new ArgumentNullException(nameof(DisplayToken), "Cannot create Wizard Page without a display name");
    }

    // A Header set before initialization is kept; only a null Header takes the DisplayToken.
    if (Header == null)
    {
      Header = DisplayToken;
    }
    return base.OnInitialized();
  }
}

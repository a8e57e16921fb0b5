/*
 * Hosts the launcher's main window, bound to a launcher view model that it registers itself with
 * as event listener, and whose flags gate key and two-finger-tap hotkeys. The size handler is
 * subscribed in the constructor and removed on detaching from the logical tree. Show refuses to
 * run without that view model and queues logo setup plus a first title-bar resize on the UI
 * dispatcher.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Zaltaria.Prodigi.Common.Windows.Window;
using Zaltaria.Prodigi.Launcher.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon;
using Zaltaria.Prodigi.ProdigiCommon.Gesture.Events;
using Zaltaria.Prodigi.ProdigiCommon.Images.Icons;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Views;
using Zaltaria.Prodigi.ProdigiCommon.Views.Enums;

namespace Zaltaria.Prodigi.Launcher.Windows.Views;

public sealed partial class MainWindow : WindowsBaseMainWindow, IFocusableViewEventListener
{
    public MainWindow()
    {
        InitializeComponent();
        Title = LauncherProductInformations.APPLICATIONNAME;
        base.SizeChanged += OnSizeChanged;
    }

    #region Public - Properties

    /// <summary>
    /// Hides the base property with a typed view that yields null when the context is missing or of
    /// another type, which the null guards below rely on.
    /// </summary>
    public new LauncherBaseMainWindowViewModel? DataContext {
        get => base.DataContext as LauncherBaseMainWindowViewModel;
    }
    
    public ProdigiFocusDispatcher FocusDispatcher {
        get => _focusDispatcher;
    }
    
    #endregion

    #region Protected - OnDetachedFromLogicalTree

    protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e)
    {
        base.SizeChanged -= OnSizeChanged;
        base.OnDetachedFromLogicalTree(e);
    }

    #endregion

    #region Protected - OnDataContextChanged

    protected override void OnDataContextChanged(EventArgs e) {
        // Without a launcher view model the base handler is skipped too.
        if(DataContext == null) { return; }
        DataContext.Init();
        DataContext.EventListener = this;
        _controlsBanner = WindowControls;
        base.OnDataContextChanged(e);
    }
    
    #endregion

    #region Protected - OnActivated

    protected override void OnActivated(object? sender, EventArgs e)
        {
            base.OnActivated(sender, e);
            _focusDispatcher.RefocusActiveView(false);
        }
    
    #endregion

    #region Protected - OnKeyDown
    
    protected override void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if(DataContext == null) { return; }
        
        // Refreshed from the model on every key press, before the base handler runs.
        _allowHotkeyExecution = DataContext.AllowHotkeyExecution;
        base.OnKeyDown(sender, e);
    }
    
    #endregion

    #region Public - Show
 
    public override void Show() {
        if(DataContext == null) { return; }
        
        // Posted, not called, so both run later on the UI thread at render priority, after
        // base.Show below.
        Dispatcher.UIThread.Post(InitControls, DispatcherPriority.Render);
        Dispatcher.UIThread.Post(OnSizeChanged, DispatcherPriority.Render);
        base.Show();
    }
    
    #endregion

    #region Protected - OnTwoFingersTapEvent
    
    protected override void OnTwoFingersTapEvent(object sender, ProdigiTwoFingersTapEventArgs e) {
        // Marking the tap handled swallows it when no model is bound or the model blocks hotkeys.
        if (DataContext == null || DataContext.PreventHotkeyExecution) { e.Handled = true; }
        else {
            base.OnTwoFingersTapEvent(sender, e);
        }
    }

    #endregion

    #region Public - CleanupLoadingOverlay

    public void CleanupLoadingOverlay()
    {
        // Only an overlay model implementing ICleanup is cleaned; otherwise nothing happens.
        if (LoadingOverlay.DataContext is ICleanup cleanup)
        {
            cleanup.Cleanup();
        }
    }

    #endregion
    
    #region Private - Methods
    
    private void OnSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        OnSizeChanged();
    }

    /// <summary>
    /// Shared by the SizeChanged handler and the post queued in Show.
    /// </summary>
    private void OnSizeChanged()
    {
        WindowControls.Resize(RootGrid, ControlOwnerType.TitleBar, 100d);
    }
    
    private void InitControls()
    {
        DataContext.Logo = Icons.logo_prodigi;
   }
    #endregion
}

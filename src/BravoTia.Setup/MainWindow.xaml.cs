/*
 * Runs a setup window that either installs or uninstalls, depending on the mode in the launch
 * options. The primary button starts the matching InstallerEngine call. Its log messages and
 * fractional progress come back into the status text, log box and progress bar. The flags _isBusy
 * and _isDone are shared by SetBusy, MarkDone and the terms checkbox handler to decide which
 * controls are enabled, and on success Finish takes the place of the primary and cancel buttons.
 * The language is loaded at construction and saved when it changes or an install starts, and
 * ApplyLanguage rewrites the cultures and every label.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace BravoTia.Setup;

public partial class MainWindow : Window
{
    private readonly LaunchOptions _launchOptions;
    private bool _isBusy;
    private bool _isDone;
    private string? _installedAppDir;
    private bool _launchAfterFinish;
    private SetupLanguage _language;

    public MainWindow(LaunchOptions launchOptions)
    {
        _launchOptions = launchOptions;
        // The language must be set before ConfigureLanguageSelector selects it. The
        // SelectionChanged that selection raises then finds the same language and returns early.
        // ConfigureMode and ApplyLanguage need the controls built by InitializeComponent.
        _language = SetupLocalization.LoadSavedOrSystemLanguage();
        InitializeComponent();
        ConfigureLanguageSelector();
        ConfigureMode();
        ApplyLanguage();
    }

    private void ConfigureMode()
    {
        if (_launchOptions.Mode == SetupMode.Uninstall)
        {
            InstallPanel.Visibility = Visibility.Collapsed;
            UninstallPanel.Visibility = Visibility.Visible;
            UninstallPathTextBox.Text = _launchOptions.InstallDir ?? InstallerEngine.GetDefaultInstallDir();
            RemoveUserDataCheckBox.IsChecked = _launchOptions.RemoveUserData;

            if (_launchOptions.Quiet)
            {
                // A quiet uninstall starts without a confirmation prompt once the window has
                // loaded, so the controls exist before SetBusy touches them.
                Loaded += async (_, _) => await BeginUninstallAsync(confirm: false);
            }
        }
        else
        {
            // The path is chosen in this order: an explicit launch option, then the registered
            // install location, then the default folder.
            InstallPathTextBox.Text = _launchOptions.InstallDir
                ?? InstallerEngine.TryGetRegisteredInstallLocation()
                ?? InstallerEngine.GetDefaultInstallDir();
            // Install stays disabled until the terms checkbox is ticked.
            // AcceptTermsCheckBox_Changed and SetBusy re-enable it.
            PrimaryActionButton.IsEnabled = false;
        }
    }

    /// <summary>
    /// This is an async void handler, so both Begin methods catch their own exceptions rather than
    /// letting them escape here.
    /// </summary>
    private async void PrimaryActionButton_Click(object sender, RoutedEventArgs e)
    {
        if (_launchOptions.Mode == SetupMode.Uninstall)
        {
            await BeginUninstallAsync(confirm: true);
        }
        else
        {
            await BeginInstallAsync();
        }
    }

    private async Task BeginInstallAsync()
    {
        var options = new InstallerOptions(
            InstallPathTextBox.Text.Trim(),
            DesktopShortcutCheckBox.IsChecked == true,
            QuickLaunchShortcutCheckBox.IsChecked == true,
            StartMenuShortcutCheckBox.IsChecked == true,
            LaunchAfterInstallCheckBox.IsChecked == true);

        SetBusy(true);
        // The chosen language is saved when an install starts, even if the selector was never
        // changed.
        SetupLocalization.SaveLanguage(_language);
        AppendLog(T("InstallStarted"));

        try
        {
            // Progress<T> captures the UI synchronization context here, so AppendLog and the
            // progress lambda run on the UI thread and can update controls.
            var log = new Progress<string>(AppendLog);
            var progress = new Progress<double>(value =>
            {
                // The engine reports a fraction that is scaled and clamped. For example, 0.42
                // shows as 42, and 1.3 is capped at 100.
                SetupProgressBar.Value = Math.Clamp(value * 100d, 0d, 100d);
            });

            await InstallerEngine.InstallAsync(options, log, progress, CancellationToken.None);
            // These values are kept for FinishButton_Click, which launches the app only after this
            // successful path.
            _installedAppDir = options.InstallDir;
            _launchAfterFinish = options.LaunchAfterInstall;
            StatusTextBlock.Text = T("InstallSucceeded");
            MarkDone();
        }
        catch (Exception ex)
        {
            StatusTextBlock.Text = T("InstallFailed");
            MessageBox.Show(this, SetupLocalization.TranslateEngineMessage(_language, ex.Message), T("SetupTitle"), MessageBoxButton.OK,
                MessageBoxImage.Error);
            // On failure _isDone is still false, so SetBusy(false) re-enables the controls and the
            // user can retry.
            SetBusy(false);
        }
    }

    private async Task BeginUninstallAsync(bool confirm)
    {
        if (confirm)
        {
            var answer = MessageBox.Show(
                this,
                T("UninstallConfirm"),
                T("UninstallTitle"),
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);
            // Any answer other than Yes returns before the controls are locked or anything is
            // logged.
            if (answer != MessageBoxResult.Yes) return;
        }

        var options = new UninstallerOptions(
            UninstallPathTextBox.Text.Trim(),
            RemoveUserDataCheckBox.IsChecked == true,
            _launchOptions.TempRun);

        SetBusy(true);
        AppendLog(T("UninstallStarted"));

        try
        {
            var log = new Progress<string>(AppendLog);
            var progress = new Progress<double>(value =>
            {
                SetupProgressBar.Value = Math.Clamp(value * 100d, 0d, 100d);
            });

            await InstallerEngine.UninstallAsync(options, log, progress, CancellationToken.None);
            StatusTextBlock.Text = T("UninstallSucceeded");
            MarkDone();
            // A quiet run closes the window on success. On failure it ends the application with
            // exit code 1 and shows no message box.
            if (_launchOptions.Quiet)
            {
                Close();
            }
        }
        catch (Exception ex)
        {
            StatusTextBlock.Text = T("UninstallFailed");
            if (_launchOptions.Quiet)
            {
                Application.Current.Shutdown(1);
                return;
            }

            MessageBox.Show(this, SetupLocalization.TranslateEngineMessage(_language, ex.Message), T("SetupTitle"), MessageBoxButton.OK,
                MessageBoxImage.Error);
            SetBusy(false);
        }
    }

    private void BrowseButton_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFolderDialog
        {
            Title = T("ChooseInstallFolder"),
            InitialDirectory = Directory.Exists(InstallPathTextBox.Text)
                ? InstallPathTextBox.Text
                : InstallerEngine.GetDefaultInstallDir()
        };

        if (dialog.ShowDialog(this) == true)
        {
            InstallPathTextBox.Text = dialog.FolderName;
        }
    }

    private void AcceptTermsCheckBox_Changed(object sender, RoutedEventArgs e)
    {
        // The button is enabled only when the terms are accepted and no run is in progress or
        // finished.
        PrimaryActionButton.IsEnabled = AcceptTermsCheckBox.IsChecked == true && !_isBusy && !_isDone;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // Closing is ignored while work runs. SetBusy also disables this button, so this check is
        // a second guard.
        if (_isBusy) return;
        Close();
    }

    private void FinishButton_Click(object sender, RoutedEventArgs e)
    {
        // The app is launched only after a finished install with launch-after-install ticked and a
        // recorded directory. Otherwise Finish just closes.
        if (_launchOptions.Mode == SetupMode.Install
            && _isDone
            && _launchAfterFinish
            && !string.IsNullOrWhiteSpace(_installedAppDir))
        {
            InstallerEngine.StartInstalledApp(_installedAppDir);
        }

        Close();
    }

    private void SetBusy(bool busy)
    {
        _isBusy = busy;
        // A control is editable only when the window is idle and not finished. For example,
        // busy=false with done=true leaves every control disabled.
        var editable = !busy && !_isDone;
        // Uninstall mode has no terms to accept, so only editability gates its primary button.
        PrimaryActionButton.IsEnabled = editable && (_launchOptions.Mode == SetupMode.Uninstall
            || AcceptTermsCheckBox.IsChecked == true);
        CancelButton.IsEnabled = editable;
        BrowseButton.IsEnabled = editable;
        InstallPathTextBox.IsEnabled = editable;
        DesktopShortcutCheckBox.IsEnabled = editable;
        QuickLaunchShortcutCheckBox.IsEnabled = editable;
        StartMenuShortcutCheckBox.IsEnabled = editable;
        LaunchAfterInstallCheckBox.IsEnabled = editable;
        RemoveUserDataCheckBox.IsEnabled = editable;
        AcceptTermsCheckBox.IsEnabled = editable;
    }

    private void MarkDone()
    {
        _isDone = true;
        // _isDone is set before SetBusy runs, so SetBusy disables every control instead of
        // re-enabling them.
        SetBusy(false);
        PrimaryActionButton.Visibility = Visibility.Collapsed;
        CancelButton.Visibility = Visibility.Collapsed;
        FinishButton.Visibility = Visibility.Visible;
    }

    private void AppendLog(string message)
    {
        // Messages from the engine and from the window share this path, so all of them are
        // translated before being shown and logged with a timestamp such as [14:03:07].
        message = SetupLocalization.TranslateEngineMessage(_language, message);
        StatusTextBlock.Text = message;
        LogTextBox.AppendText($"[{DateTime.Now:HH:mm:ss}] {message}{Environment.NewLine}");
        LogTextBox.ScrollToEnd();
    }

    private void ConfigureLanguageSelector()
    {
        var options = SetupLocalization.SupportedLanguages
            .Select(language => new LanguageOption(language.DisplayName, language.Language))
            .ToArray();

        LanguageComboBox.ItemsSource = options;
        // If the saved language is not among the supported ones, the first entry is selected
        // instead.
        LanguageComboBox.SelectedItem = options.FirstOrDefault(option => option.Language == _language) ?? options.First();
    }

    private void LanguageComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // This returns when the selection matches the current language, which includes the initial
        // selection made in the constructor, so nothing is saved or reapplied needlessly.
        if (LanguageComboBox.SelectedItem is not LanguageOption option || option.Language == _language)
        {
            return;
        }

        _language = option.Language;
        SetupLocalization.SaveLanguage(_language);
        ApplyLanguage();
    }

    private void ApplyLanguage()
    {
        var culture = SetupLocalization.CultureFor(_language);
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
        // The WPF Language property follows the culture, so the window's culture-aware formatting
        // matches the chosen language.
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(culture.IetfLanguageTag);

        var uninstall = _launchOptions.Mode == SetupMode.Uninstall;
        Title = uninstall ? T("UninstallTitle") : T("InstallTitle");
        TitleTextBlock.Text = uninstall ? T("UninstallTitle") : T("InstallTitle");
        SubtitleTextBlock.Text = uninstall ? T("UninstallSubtitle") : T("InstallSubtitle");
        LanguageLabelTextBlock.Text = T("Language");

        InstallFolderTitleTextBlock.Text = T("InstallFolder");
        BrowseButton.Content = T("Browse");
        ShortcutsTitleTextBlock.Text = T("Shortcuts");
        DesktopShortcutCheckBox.Content = T("DesktopShortcut");
        QuickLaunchShortcutCheckBox.Content = T("QuickLaunchShortcut");
        StartMenuShortcutCheckBox.Content = T("StartMenuShortcut");
        LaunchAfterInstallCheckBox.Content = T("LaunchAfterInstall");
        LegalTitleTextBlock.Text = T("LegalTitle");
        LegalTextBox.Text = T("LegalText");
        AcceptTermsCheckBox.Content = T("LegalAccept");

        UninstallTitleTextBlock.Text = T("UninstallTitle");
        UninstallDescriptionTextBlock.Text = T("UninstallDescription");
        UninstallFolderTitleTextBlock.Text = T("InstallFolder");
        RemoveUserDataCheckBox.Content = T("RemoveUserData");

        CancelButton.Content = T("Cancel");
        PrimaryActionButton.Content = uninstall ? T("Uninstall") : T("Install");
        FinishButton.Content = T("Finish");
        // The status is reset to Ready only when idle. A status showing progress or a final result
        // keeps its text after a language switch.
        if (!_isBusy && !_isDone)
        {
            StatusTextBlock.Text = T("Ready");
        }
    }

    private string T(string key) => SetupLocalization.Text(_language, key);

    private sealed record LanguageOption(string Label, SetupLanguage Language)
    {
        /// <summary>
        /// A combo box that renders items through ToString shows the display name instead of the
        /// record's default text.
        /// </summary>
        public override string ToString() => Label;
    }
}

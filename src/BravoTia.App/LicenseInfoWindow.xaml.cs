/*
 * Shows a licence-information window that lets the user enter a customer name, email and serial
 * key, validate them through LicenseService, and see whether the software is unlocked. The current
 * LicenseState is held in one field. Validation and clearing both replace that field, raise
 * LicenseStateChanged for the owner, and then redraw the window through DisplayState. All visible
 * text is looked up by key for the language passed at construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using BravoTia.App.Models;
using BravoTia.App.Services;

namespace BravoTia.App;

public partial class LicenseInfoWindow : Window
{
    private readonly LicenseService _licenseService;
    private readonly AppLanguage _language;
    /// <summary>
    /// Not readonly because validation and clearing replace it, and DisplayState always reads the
    /// latest value.
    /// </summary>
    private LicenseState _licenseState;

    /// <summary>
    /// The fields are assigned before InitializeComponent, and ApplyLanguage runs before
    /// DisplayState, so the state and language are ready when the controls are first filled.
    /// </summary>
    public LicenseInfoWindow(LicenseService licenseService, LicenseState licenseState, AppLanguage language)
    {
        _licenseService = licenseService;
        _licenseState = licenseState;
        _language = language;

        InitializeComponent();
        ApplyLanguage();
        DisplayState();
    }

    /// <summary>
    /// Raised after each validation or clear and before the window redraws. It carries the new
    /// state even when that state is still locked.
    /// </summary>
    public event EventHandler<LicenseState>? LicenseStateChanged;

    private async void ValidateButton_OnClick(object sender, RoutedEventArgs e)
    {
        // If any of the three inputs is empty or whitespace, the method stops here with a warning
        // and the service is never called.
        if (string.IsNullOrWhiteSpace(CustomerNameTextBox.Text) ||
            string.IsNullOrWhiteSpace(CustomerEmailTextBox.Text) ||
            string.IsNullOrWhiteSpace(SerialKeyTextBox.Text))
        {
            MessageBox.Show(this, T("LicenseInputRequired"), T("LicenseWindowTitle"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        try
        {
            // SetBusy(true) sits inside the try, so the finally block re-enables the controls even
            // if ValidateAndSaveAsync throws. The exception still escapes this async void handler.
            SetBusy(true);
            LicenseStatusTextBlock.Text = T("CheckingLicense");
            LicenseStatusTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(37, 99, 235));

            // The raw text box contents are passed without trimming.
            var result = await _licenseService.ValidateAndSaveAsync(
                SerialKeyTextBox.Text,
                CustomerNameTextBox.Text,
                CustomerEmailTextBox.Text);

            // The result replaces the state whether or not it unlocks. For a locked result,
            // DisplayState shows the result's Message and refills the text boxes from it.
            _licenseState = result;
            LicenseStateChanged?.Invoke(this, _licenseState);
            DisplayState();

            // Only success gets a dialog; a failure is reported solely through the status text.
            if (_licenseState.IsUnlocked)
            {
                MessageBox.Show(this, T("LicenseSaved"), T("LicenseWindowTitle"), MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        finally
        {
            SetBusy(false);
        }
    }

    private void ClearLicenseButton_OnClick(object sender, RoutedEventArgs e)
    {
        // The saved state is cleared before the in-memory state is replaced with a locked one, so
        // the owner is notified of a state that matches storage.
        _licenseService.ClearSavedState();
        _licenseState = LicenseState.Locked(T("LicenseStatusLocked"));
        LicenseStateChanged?.Invoke(this, _licenseState);
        DisplayState();
    }

    private void OpenWebsiteButton_OnClick(object sender, RoutedEventArgs e)
    {
        OpenWebsite();
    }

    private void WebsiteValueTextBlock_OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        OpenWebsite();
    }

    private void CloseButton_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void ApplyLanguage()
    {
        Title = T("LicenseWindowTitle");
        WindowSubtitleTextBlock.Text = T("LicenseInfoSubtitle");
        InfoTitleTextBlock.Text = T("LicenseInfoTitle");
        ProductLabelTextBlock.Text = T("Product");
        CompanyLabelTextBlock.Text = T("Company");
        OwnerLabelTextBlock.Text = T("Responsible");
        CopyrightLabelTextBlock.Text = T("Copyright");
        CopyrightValueTextBlock.Text = $"Copyright © {DateTime.Now.Year} Northwind Labs, Alex Sample";
        WebsiteLabelTextBlock.Text = T("Website");

        ActivationTitleTextBlock.Text = T("LicenseActivation");
        CustomerNameLabelTextBlock.Text = T("CustomerName");
        CustomerEmailLabelTextBlock.Text = T("CustomerEmail");
        SerialKeyLabelTextBlock.Text = T("SerialKey");
        ClearLicenseButton.Content = T("ClearLicense");
        OpenWebsiteButton.Content = T("OpenWebsite");
        ValidateButton.Content = T("UnlockSoftware");
        CloseButton.Content = T("Close");
    }

    private void DisplayState()
    {
        // Overwrites whatever the user typed with the values held in the state.
        CustomerNameTextBox.Text = _licenseState.CustomerName;
        CustomerEmailTextBox.Text = _licenseState.CustomerEmail;
        SerialKeyTextBox.Text = _licenseState.SerialKey;

        if (_licenseState.IsUnlocked)
        {
            LicenseStatusTextBlock.Text = T("LicenseStatusUnlocked");
            LicenseStatusTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129));
            LicenseDetailsTextBlock.Text = BuildLicenseDetails();
            ClearLicenseButton.Visibility = Visibility.Visible;
        }
        else
        {
            // Falls back to the generic locked text when the state carries no message.
            LicenseStatusTextBlock.Text = string.IsNullOrWhiteSpace(_licenseState.Message) ? T("LicenseStatusLocked") : _licenseState.Message;
            LicenseStatusTextBlock.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(239, 68, 68));
            LicenseDetailsTextBlock.Text = T("LicenseRequired");
            ClearLicenseButton.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Joins the parts that are present with " | ". For example, a state with only LicensedTo and
    /// ValidUntil yields "label: name | label: date". The result is empty if neither part is
    /// present. Dates are converted to local time and use the current culture's short date format.
    /// </summary>
    private string BuildLicenseDetails()
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(_licenseState.LicensedTo))
        {
            parts.Add($"{T("LicensedTo")}: {_licenseState.LicensedTo}");
        }

        if (_licenseState.ValidUntil.HasValue)
        {
            parts.Add($"{T("ValidUntil")}: {_licenseState.ValidUntil.Value.LocalDateTime:d}");
        }

        if (_licenseState.MaintenanceUntil.HasValue)
        {
            parts.Add($"{T("MaintenanceUntil")}: {_licenseState.MaintenanceUntil.Value.LocalDateTime:d}");
        }

        return string.Join(" | ", parts);
    }

    /// <summary>
    /// Blocks a second validation and edits while one is awaited. CloseButton stays enabled.
    /// </summary>
    private void SetBusy(bool isBusy)
    {
        ValidateButton.IsEnabled = !isBusy;
        OpenWebsiteButton.IsEnabled = !isBusy;
        ClearLicenseButton.IsEnabled = !isBusy;
        CustomerNameTextBox.IsEnabled = !isBusy;
        CustomerEmailTextBox.IsEnabled = !isBusy;
        SerialKeyTextBox.IsEnabled = !isBusy;
        LicenseProgressBar.Visibility = isBusy ? Visibility.Visible : Visibility.Collapsed;
    }

    private static void OpenWebsite()
    {
        // UseShellExecute is set so the system opens the address with its default handler instead
        // of trying to start it as an executable.
        Process.Start(new ProcessStartInfo("https://northwind-labs.example") { UseShellExecute = true });
    }

    /// <summary>
    /// Every localized string in the window goes through this lookup with the window's fixed
    /// language.
    /// </summary>
    private string T(string key)
    {
        return AppLocalization.Text(_language, key);
    }
}

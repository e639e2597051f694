/*
 * Window that shows a generated prompt in a text box, with a status line giving its length and
 * buttons to copy or close. Every label is looked up by key through T in the language passed to
 * the constructor.
 */
using System.Windows;
using BravoTia.App.Models;
using BravoTia.App.Services;

namespace BravoTia.App;

public partial class AiPromptWindow : Window
{
    private readonly AppLanguage _language;

    public AiPromptWindow(string prompt, AppLanguage language)
    {
        InitializeComponent();
        _language = language;
        Title = T("AiImprovementPrompt");
        TitleTextBlock.Text = T("AiImprovementPrompt");
        SubtitleTextBlock.Text = T("AiPromptSubtitle");
        CopyButton.Content = T("CopyPrompt");
        CloseButton.Content = T("Close");
        PromptTextBox.Text = prompt;
        // The character count is formatted with the culture of the chosen language.
        StatusTextBlock.Text = string.Format(AppLocalization.CultureFor(language), T("CharactersReady"), prompt.Length);
    }

    private void CopyButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Copies whatever the text box holds at click time, not the prompt argument given to the
        // constructor.
        Clipboard.SetText(PromptTextBox.Text);
        StatusTextBlock.Text = T("PromptCopied");
    }

    private void CloseButton_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private string T(string key)
    {
        return AppLocalization.Text(_language, key);
    }
}

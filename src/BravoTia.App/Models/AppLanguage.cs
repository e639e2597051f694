/*
 * Supported interface languages, and a record that pairs each one with its display name.
 */
namespace BravoTia.App.Models;

public enum AppLanguage
{
    German,
    English,
    French,
    Spanish,
    Italian,
    Dutch,
    Polish,
    Portuguese,
    Turkish,
    Russian,
    Czech,
    Swedish,
}

public sealed record LanguageDefinition(AppLanguage Language, string DisplayName);

/*
 * Lists the languages setup can offer, plus a record pairing one language with the name shown for
 * it.
 */
namespace BravoTia.Setup;

internal sealed record SetupLanguageDefinition(SetupLanguage Language, string DisplayName);

internal enum SetupLanguage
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

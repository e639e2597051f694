/*
 * Holds German and English text. Get returns one of them directly and passes both to
 * LocalizedTextCatalog.Translate for any other language.
 */
namespace BravoTia.App.Models;

public sealed record LocalizedText(string German, string English)
{
    public string Get(AppLanguage language) => language switch
    {
        AppLanguage.German => German,
        AppLanguage.English => English,
        _ => LocalizedTextCatalog.Translate(language, German, English)
    };
}

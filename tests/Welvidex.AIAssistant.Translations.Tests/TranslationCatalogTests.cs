using System.Globalization;
using Xunit;

namespace Welvidex.AIAssistant.Translations.Tests;

// Every test reads the translation database that the build puts beside the assemblies.
public class TranslationCatalogTests
{
    private static string Translate(string culture, string key)
    {
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(culture);
        TranslationCatalog.GetTranslation("Core", key, (long)TranslatorId.eUpdaterCore, out string translation);
        return translation;
    }

    [Fact]
    public void TranslatesAKeyInTheCurrentLanguage()
    {
        Assert.Equal("Remove attachment", Translate("en-US", "removeAttachmentTooltip"));
    }

    [Fact]
    public void TranslatesAKeyInAnotherLanguage()
    {
        Assert.Equal("Retirer la pièce jointe", Translate("fr-FR", "removeAttachmentTooltip"));
    }

    [Fact]
    public void FallsBackToEnglishThenToTheKey()
    {
        // French has no text for this row: its English text stands in.
        Assert.Equal("Use the following sources to answer, and name the ones you use", Translate("fr-FR", "UseSourceWithAnswer"));
        Assert.Equal("no.such.key", Translate("fr-FR", "no.such.key"));
    }

    [Fact]
    public void MapsCulturesToLanguages()
    {
        // A culture the database does not list maps to its base language, else to English.
        Assert.Equal("Aucun résultat", Translate("fr-BE", "search.noresults"));
        Assert.Equal("No results", Translate("sw-KE", "search.noresults"));
    }
}

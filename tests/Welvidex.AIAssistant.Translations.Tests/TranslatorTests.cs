/*
 * Checks the static Translator. Switching to language id 1036 raises OnLanguageChanged once, sets
 * the UI culture to fr-FR and makes lookups return French. Ids 0 and 4242 are refused without
 * raising the event. The handler is removed in finally because the event is static and would
 * otherwise outlive the test.
 */
using System.Globalization;
using Xunit;

namespace Welvidex.AIAssistant.Translations.Tests;

public class TranslatorTests
{
    [Fact]
    public void SwitchesTheLanguageAndTellsTheWindows()
    {
        var told = 0;
        EventHandler handler = (_, _) => told++;
        Translator.OnLanguageChanged += handler;
        try
        {
            // 1036 is the LCID of French (France), which matches the fr-FR culture asserted below.
            Assert.True(Translator.SetLanguage(1036));
            Assert.Equal(1, told);
            string text = "unset";
            Translator.TranslateString("search.title", "Search chats", 10000, ref text);
            Assert.Equal("Rechercher dans les discussions", text);

            // No row has the key: the caller's default, not the key.
            Translator.Cache("no.such.key", "Default", 10000, ref text);
            Assert.Equal("Default", text);

            // DEV (0) and unknown ids switch nothing.
            Assert.False(Translator.SetLanguage(0));
            Assert.False(Translator.SetLanguage(4242));
            Assert.Equal(1, told);
            Assert.Equal("fr-FR", CultureInfo.CurrentUICulture.Name);
        }
        finally
        {
            Translator.OnLanguageChanged -= handler;
        }
    }
}

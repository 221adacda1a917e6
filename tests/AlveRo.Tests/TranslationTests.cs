using System.Globalization;
using System.Runtime.CompilerServices;
using AlveRo.Gui;
using Welvidex.Bim.Tools.Managed;
using Xunit;

namespace AlveRo.Tests;

/// <summary>
/// The module initializer runs before any test in this assembly, so every test sees these settings.
/// </summary>
internal static class Setup
{
    /// <summary>English user interface, invariant numbers, application data under a temporary home.</summary>
    [ModuleInitializer]
    internal static void Init()
    {
        // Data and configuration go under a fresh temporary folder, so tests never touch the
        // user's own XDG folders.
        string home = Directory.CreateTempSubdirectory("alvero-home").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(home, "data")).FullName);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(home, "config")).FullName);
        // The UI culture picks the translator's language; "ENG" is expected below.
        CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
    }
}

// The translators and the sender's queue are process-wide, so these tests run in turn.
[Collection("translators")]
public class TranslationTests
{
    [Fact]
    public void Translator_ReadsInItsLanguageAndInPivots()
    {
        // One shared instance per id; an unknown id gives null.
        StringTranslatorCs translator = StringTranslatorCs.GetInstance(1);
        Assert.Same(translator, StringTranslatorCs.GetInstance(1));
        Assert.Null(StringTranslatorCs.GetInstance(99));
        Assert.Equal("ENG", translator.GetLanguageName());

        string text = "";
        // Id 2 has a Name entry; id 3 has no CONTROL_STR entry.
        Assert.True(translator.TranslateString(2, ref text, TranslationTypeCs.Name));
        Assert.Equal("Cancel", text);
        Assert.False(translator.TranslateString(3, ref text, TranslationTypeCs.CONTROL_STR));

        // Pivot slots 1 and 2 hold French and German; PivotString reads the slot named by its last
        // argument.
        translator.ChangePivot("FRA", 1);
        translator.ChangePivot("GER", 2);
        Assert.True(translator.PivotString(2, TranslationTypeCs.ControlStrings, ref text, 1));
        Assert.Equal("Annuler", text);
        Assert.True(translator.PivotString(2, TranslationTypeCs.ControlStrings, ref text, 2));
        Assert.Equal("Abbrechen", text);
        Assert.False(translator.PivotString(2, TranslationTypeCs.Tooltip, ref text, 2));

        // ReadDatabase takes the language from CurrentUICulture; the regional cultures de-AT and
        // fr-CA still give GER and FRA.
        CultureInfo.CurrentUICulture = new CultureInfo("de-AT");
        translator.ReadDatabase();
        Assert.Equal("GER", translator.GetLanguageName());
        CultureInfo.CurrentUICulture = new CultureInfo("fr-CA");
        translator.ReadDatabase();
        Assert.Equal("FRA", translator.GetLanguageName());
        // English is restored because the translator is shared with the other tests in the
        // collection.
        CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        translator.ReadDatabase();
    }

    [Fact]
    public void Translator_IteratesByTypeAndReportsProgress()
    {
        StringTranslatorCs translator = StringTranslatorCs.GetInstance(2);
        var ids = new List<int>();
        // Translator 2 iterates its CONTROL_STR ids in order: 10, then 11.
        for (translator.InitStringsIterator(TranslationTypeCs.CONTROL_STR); !translator.StringsIteratorEnded(TranslationTypeCs.CONTROL_STR); translator.StringsIteratorMoveNext(TranslationTypeCs.CONTROL_STR))
            ids.Add(translator.GetStringsIteratorAutomationId(TranslationTypeCs.CONTROL_STR));
        Assert.Equal([10, 11], ids);

        var names = new List<string>();
        var codes = new List<int>();
        translator.GetAvailableLanguages(names, codes);
        Assert.Equal(["DEV", "ENG", "FRA", "GER"], names);
        // Codes line up with the names by index.
        Assert.Equal([0, 9, 12, 7], codes);
        var progress = new List<double>();
        translator.GetLanguagesProgressState(progress);
        // Progress is a percentage per language, in the same order as the names.
        Assert.Equal([100.0, 75.0, 50.0, 25.0], progress);
    }

    [Fact]
    public void Sender_QueuesTranslations_AndTheTranslatorWritesThemBack()
    {
        // The queue is process-wide, so it is emptied first.
        TranslationSender.ClearPendingTranslations();
        // Only a registered translator takes updates; id 5 is refused below.
        TranslationSender.AddAssistedTranslator(1, 7);
        Assert.False(TranslationSender.UpdateTranslation(5, TranslationTypeCs.Strings, 1, "x", "x"));
        // A translation equal to the original text is not queued.
        Assert.False(TranslationSender.UpdateTranslation(1, TranslationTypeCs.Strings, 1, "Units", "Units"));

        Assert.True(TranslationSender.UpdateTranslation(1, TranslationTypeCs.Strings, 1, "Measures", "Units"));
        Assert.True(TranslationSender.UpdateTranslation(1, TranslationTypeCs.ToolTips, 1, "Accept", "OK"));
        // A second update for the same id and type replaces the first: two remain, and "Measures"
        // is no longer pending.
        Assert.True(TranslationSender.UpdateTranslation(1, TranslationTypeCs.Strings, 1, "Unit system", "Units"));
        Assert.Equal(2, TranslationSender.CountPendingTranslations());
        Assert.True(TranslationSender.IsPendingTranslation("Unit system"));
        Assert.False(TranslationSender.IsPendingTranslation("Measures"));

        StringTranslatorCs translator = StringTranslatorCs.GetInstance(1);
        string text = "";
        // A pending translation is already read through the translator before anything is written.
        translator.TranslateString(1, ref text, TranslationTypeCs.Strings);
        Assert.Equal("Unit system", text);

        // The server took the string: it is written to the local database and survives a re-read.
        translator.AddStringIdToUpdateInLocalMdb(1, TranslationTypeCs.Strings);
        // Only the ids added above are written; the pending tooltip is not.
        translator.UpdateLocalMdb();
        translator.ReadDatabase();
        translator.TranslateString(1, ref text, TranslationTypeCs.Strings);
        Assert.Equal("Unit system", text);
        // The tooltip was not taken: a re-read drops it.
        Assert.False(translator.TranslateString(1, ref text, TranslationTypeCs.ToolTips));

        // Clearing leaves the queue empty for the next test.
        TranslationSender.ClearPendingTranslations();
        Assert.Equal(0, TranslationSender.CountPendingTranslations());
        Assert.False(TranslationSender.IsPendingTranslation("Unit system"));
    }

    [Fact]
    public void SuperTooltipImage_IsCopiedBesideTheTranslatorAndTheStringStillSent()
    {
        // The image sits in its own folder, so it ends up in another one.
        string image = Path.Combine(Directory.CreateTempSubdirectory("stt").FullName, "picture.png");
        File.WriteAllBytes(image, [1, 2, 3]);
        string translation = "<H>Translate<P>" + image;

        Assert.True(TranslationSender.MoveAndUploadSuperToolTipImage(2, 7, 11, "Translator2.mdb", TranslationTypeCs.SuperToolTips, ref translation));

        // The picture path becomes a file name built from string id 11.
        Assert.Equal("<H>Translate<P>tooltip11.png", translation);
        string copied = new SuperTooltipData(2, translation).PictureFullPath;
        // The bytes are read at the path resolved from the new name, so the file itself was copied
        // there.
        Assert.Equal([1, 2, 3], File.ReadAllBytes(copied));
    }
}

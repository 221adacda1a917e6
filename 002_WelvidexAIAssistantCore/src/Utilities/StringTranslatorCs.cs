namespace Welvidex.AIAssistant.Core.Utilities;

public static class StringTranslatorCs
{
    /// <summary>
    /// Static entry point to generate static strings translations - to be used only in static variables initializers, attributes and other constructs which can be initialized one time per application.
    /// </summary>
    public static void StaticTranslateString(string defaultTranslation,
                           ref string translatedString)
    {
        if (AssistantTranslator.Translator != null)
        {
            AssistantTranslator.Translator.StaticTranslateString(defaultTranslation, ref translatedString);
        }
        else
        {
            translatedString = defaultTranslation;
        }
    }

    public static void StaticTranslateStringFromMdb(string defaultTranslation,
                               string automationString,
                               long translatorId,
                               ref string translatedString)
    {
        if (AssistantTranslator.Translator != null)
        {
            AssistantTranslator.Translator.StaticTranslateStringFromMdb(defaultTranslation, automationString, translatorId, ref translatedString);
        }
        else
        {
            translatedString = defaultTranslation;
        }
    }
}

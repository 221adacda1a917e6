/*
 * Holds process-wide translation state: the current ITranslator, the active language code and an
 * event raised when the language changes. InitStringTranslator picks a language, either the one
 * given or one derived from the user's Windows nation setting via GetUserGeoID, then
 * UnifyLanguageCode, then LanguageSupported, and falls back to 9 for English. SetAssitantLanguage
 * later swaps the translator and code and notifies listeners. All members are static, so every
 * caller shares one Translator and LangCode.
 */
using System.Runtime.InteropServices;
using Welvidex.AIAssistant.Translations;
using Welvidex.AIAssistant.Core.Services;

namespace Welvidex.AIAssistant.Core.Utilities;

public class AssistantTranslator
{
    /// <summary>
    /// Stays null until InitStringTranslator runs; StringTranslatorCs falls back to the default
    /// text while it is null.
    /// </summary>
    public static ITranslator Translator { get; private set; }
    public static int LangCode { get; private set; } = 9; //Default EnglishUS;

    public static event EventHandler LanguageUpdated;

    /// <summary>
    /// An explicit languageId is used as given, without unification. So 1033 fails
    /// LanguageSupported and becomes 9, while 3084 is kept.
    /// </summary>
    public static void InitStringTranslator(int translatorId, int languageId = -1)
    {

        LangCode = languageId > 0 ? languageId : GetLanguage();
        if (!LanguageSupported(LangCode))
            LangCode = 9;
        try
        {
            // If this call throws, the catch makes one identical attempt; an exception from that
            // second attempt leaves this method.
            Translator = TranslatorFactory.CreateMultiLanguageTranslator();
        }
        catch
        {
            Translator = TranslatorFactory.CreateMultiLanguageTranslator();
        }

        // LangCode already equals the argument here, so this call returns true at once and
        // LanguageUpdated is not raised during initialisation.
        _ = AssistantTranslator.SetAssitantLanguage(LangCode);
    }

    public static bool SetAssitantLanguage(int selectedLangCode)
    {
        try
        {
            // Choosing the already active code is a no-op that reports success without recreating
            // the translator or raising the event.
            if(selectedLangCode == LangCode)
                return true;

            try
            {
                Translator = TranslatorFactory.CreateMultiLanguageTranslator();
            }
            catch
            {
                Translator = TranslatorFactory.CreateMultiLanguageTranslator();
            }
            // The code is stored as passed, without UnifyLanguageCode or LanguageSupported. It is
            // assigned only after a translator was created, so a throw leaves the previous
            // LangCode in place.
            LangCode = selectedLangCode;

            // Handlers receive null for both sender and args and should read LangCode instead.
            LanguageUpdated?.Invoke(null, null);

            return true;
        }
        catch(Exception e)
        {
            // Any exception, including one thrown by a LanguageUpdated handler, is logged here and
            // reported as false.
            LoggingService.Instance.Log("Error", "Trying to set language in assistant ended with error:" + e.Message);
            return false;
        }
    }

    [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    static extern int GetUserGeoID(GeoClass geoClass);

    //geo type needed for GetUserGeoId
    private  enum GeoClass
    {
        Nation = 16,
        Region = 14
    }

    /// <summary>
    /// Converts the user's nation geo ID to a Windows language code. Unlisted nations and any
    /// exception both yield 9.
    /// </summary>
    public static int GetMachineCurrentLanguageCode()
    {
        {
            try
            {
                var machineLangCode = GetUserGeoID(GeoClass.Nation);

                switch (machineLangCode)
                {
                    case 242:
                        return 2057; //English UK
                    case 244:
                        return 1033; //English US
                    case 84:
                        return 1036; //French
                    case 39:
                        return 3084; //French Canada
                    case 94:
                        return 1031; //German
                    case 75:
                        return 1029; //Czech
                    case 143:
                        return 1051; //Slovak
                    case 191:
                        return 1045; //Polish
                    case 200:
                        return 1048; //Romanian
                    case 118:
                        return 1040; //Italian Italy
                    case 217:
                        return 1034; //Spanish Spain
                    case 193:
                        return 2070; //Portuguese for portugal
                    case 32:
                        return 1046; //Brazilian Port.
                    case 176:
                        return 1043; //Dutch
                    case 203:
                        return 1049; //Russian
                    case 35:
                        return 1026; //Bulgarian
                    case 235:
                        return 1055; //Turkish
                    case 237:
                        return 1028; //Taiwan-Chinese
                    case 134:
                        return 1042; //Korean
                    default:
                        return 9;
                }
            }
            catch (Exception ex)
            {
                LoggingService.Instance.Log("Error", ex.ToString());
            }

            return 9;
        }
    }

    /// <summary>
    /// Collapses regional variants onto one code per language, for example 2057 and 1033 to 9, 3084
    /// to 1036 and 1046 to 2070. Unknown codes become 9.
    /// </summary>
    public static int UnifyLanguageCode(int langCode)
    {
        switch (langCode)
        {
            case 9:
            case 1033:
            case 2057:
                return 9; //English
            case 3084:
            case 1036:
                return 1036; //French
            case 1031:
                return 1031; //German
            case 1029:
                return 1029; //Czech
            case 1051:
                return 1051; //Slovak
            case 1045:
                return 1045; //Polish
            case 1048:
                return 1048; //Romanian
            case 1040:
                return 1040; //Italian
            case 1034:
                return 1034; //Spanish
            case 2070:
            case 1046:
                return 2070; //Portuguese
            case 1043:
                return 1043; //Dutch
            case 1049:
                return 1049; //Russian
            case 1026:
                return 1026; //Bulgarian
            case 1055:
                return 1055; // Turkish
            case 1028:
                return 1028; // Taiwan - Chinese
            case 1042:
                return 1042; // Korean
        }

        return 9;
    }

    /// <summary>
    /// Only these ten codes pass. Slovak 1051 and Russian 1049 are unified by UnifyLanguageCode but
    /// rejected here.
    /// </summary>
    public static bool LanguageSupported(int langCode)
    {
            switch (langCode)
            {
                case 9: //English
                case 1036: //French
                case 1031: //German
                case 1029: //Czech
                case 1045: //Polish
                case 1048: //Romanian
                case 1040: //Italian
                case 1034: //Spanish
                case 2070: //Portuguese
                case 3084: //French Canada
                    return true;
            }
            return false;
    }

    private static int GetLanguage()
    {
        // Worked example: geo 39 gives 3084, which unifies to 1036 and is supported. Geo 203 gives
        // 1049, which is unsupported, so the result is 9.
        int langCode = AssistantTranslator.UnifyLanguageCode(AssistantTranslator.GetMachineCurrentLanguageCode());


        return LanguageSupported(langCode) ? langCode : 9;
    }
}

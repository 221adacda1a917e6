namespace Welvidex.AIAssistant.Core
{
    /// <summary>
    /// Values follow Windows language identifiers (LCIDs). For example, US is 1033 (en-US) and
    /// ENG_UK is 2057 (en-GB). ENG_INT uses 9, the bare primary-language id for English rather than
    /// a full locale. DEV is 0, the value an unset field gets.
    /// </summary>
    public enum LanguageCodes : int
    {
        /// Indicates the language is in Development
        DEV = 0,
        /// <summary>
        /// Bulgarian, Windows language identifier 1026.
        /// </summary>
        BG = 1026,
        /// **** Indicates the language is Chinese
        CN = 2052,
        /// **** Indicates the language is Chinese (Traditional)
        CN_TW = 1028,
        /// Indicates the language is Czech
        CZ = 1029,
        /// Indicates the language is English
        ENG_INT = 9,
        /// Indicates the language is English UK
        ENG_UK = 2057,
        /// Indicates the language is Spanish
        ES = 1034,
        /// Indicates the language is French
        FR = 1036,
        /// Indicates the language is French (Canada)
        FR_CA = 3084,
        /// Indicates the language is German
        GE = 1031,
        /// Indicates the language is Greek
        GR = 1032,
        /// Indicates the language is Hungarian
        HU = 1038,
        /// Indicates the language is Italian
        IT = 1040,
        /// Indicates the language is Japanese
        JP = 1041,
        /// Indicates the language is Korean
        KO = 1042,
        /// Indicates the language is Dutch
        NL = 1043,
        /// Indicates the language is Polish
        PL = 1045,
        /// Indicates the language is Portuguese (Portugal)
        PT = 2070,
        /// Indicates the language is Portuguese (Brazil)
        PT_BR = 1046,
        /// Indicates the language is Romanian
        RO = 1048,
        /// Indicates the language is Russian
        RU = 1049,
        /// Indicates the language is Slovakian
        SK = 1051,
        /// Indicates the language is Turkish
        TR = 1055,
        /// Indicates the language is American (US)
        US = 1033
    }
}

namespace Welvidex.Bim.Tools.Managed
{
    /// <summary>
    /// The kinds of translated strings, one table each in a translation database. The other names
    /// that callers use stand beside them as aliases with the same numbers.
    /// </summary>
    public enum TranslationTypeCs
    {
        Unknown = 0,
        Strings = 1,
        ControlStrings = 2,
        ToolTips = 3,
        SuperToolTips = 4,
        ReportStrings = 5,
        BarScheduleStrings = 6,

        Empty = Unknown,
        Menu = Strings,
        CommandString = ControlStrings,
        ToolTip = ToolTips,
        SuperToolTip = SuperToolTips,
        Report = ReportStrings,
        BarAndScheduleString = BarScheduleStrings,

        GENERAL_STR = Strings,
        CONTROL_STR = ControlStrings,
        TOOLTIP_STR = ToolTips,
        SUPER_TOOLTIP_STR = SuperToolTips,

        Name = ControlStrings,
        Tooltip = ToolTips,
        Tooltipv2 = SuperToolTips,
    }
}

/*
 * Tests formatting and parsing over the native UnitManager. Most tests create a manager through
 * pointers, set a format or scale for one visual unit type and wrap that unit in VisualUnitCs. The
 * length 63 5/16 inches is formatted in decimal millimetres and several imperial styles, checked
 * for rounding carry and sign handling, and parsed back from text in whichever format it is
 * written. The last test changes the shared GUI manager, saves it, and reloads the saved Units.cfg
 * into a new native manager to check the settings survive.
 */
using Welvidex.Bim.Tools.Managed;
using Welvidex.Bim.Tools.Native;
using Xunit;

namespace Welvidex.Bim.Tools.Tests;

public unsafe class UnitTests
{
    // 63 5/16 inches = 5' 3 5/16".
    private const double Length = 63.3125 * 0.0254;

    private static VisualUnitCs Unit(VisualUnitType type, UnitFormat format = UnitFormat.Decimal, UnitScale? scale = null)
    {
        UnitManager* manager = UnitManager.Create(null);
        manager->ChangeFormat(type, format);
        if (scale != null) manager->ChangeScale(type, scale.Value);
        return new VisualUnitCs(manager->GetVisualUnit(type));
    }

    private static string Format(VisualUnitCs unit, double valueSI, int precision)
    {
        string text = "";
        // The converter is chosen by the unit's current format: engineering gives feet with
        // decimal inches, architectural gives feet with fractional inches, fractional inches gives
        // inches only, and any other format uses SI2Decimal.
        switch (unit.Format())
        {
            case UnitFormatCs.UNF_ENGINEERING: unit.SI2ImperialEngineering(valueSI, precision, ref text); break;
            case UnitFormatCs.UNF_ARCHITECTURAL: unit.SI2ImperialArchitectural(valueSI, precision, ref text); break;
            case UnitFormatCs.UNF_FRACTIONALINCHES: unit.SI2FractionalInches(valueSI, precision, ref text); break;
            default: unit.SI2Decimal(valueSI, precision, ref text); break;
        }
        return text;
    }

    /// <summary>
    /// The length is 63.3125 × 0.0254 = 1.6081375 m, so 1608.14 mm at precision 2. For fractions
    /// the denominator is 2 to the precision: 4 gives sixteenths (5/16), and 2 gives quarters,
    /// where 0.3125 × 4 = 1.25 rounds to 1/4.
    /// </summary>
    [Theory]
    [InlineData(UnitFormat.Decimal, 2, "1608.14 mm")]
    [InlineData(UnitFormat.Decimal, 0, "1608 mm")]
    [InlineData(UnitFormat.ImperialDecimal, 3, "5' 3.313\"")]
    [InlineData(UnitFormat.ImperialDecimal, 1, "5' 3.3\"")]
    [InlineData(UnitFormat.Imperial, 4, "5' 3 5/16\"")]
    [InlineData(UnitFormat.Imperial, 2, "5' 3 1/4\"")]
    [InlineData(UnitFormat.FractionalInches, 4, "63 5/16\"")]
    [InlineData(UnitFormat.FractionalInches, 2, "63 1/4\"")]
    public void Format_LengthInEachFormat(UnitFormat format, int precision, string expected)
    {
        Assert.Equal(expected, Format(Unit(VisualUnitType.eLength, format), Length, precision));
    }

    /// <summary>
    /// 71.999 inches rounds to 72.00 at two decimals and carries into a whole "6'". -0.001 rounds
    /// to zero, and the sign is dropped, so it shows as "0'" or "0\"" and not as a negative zero.
    /// </summary>
    [Theory]
    [InlineData(UnitFormat.ImperialDecimal, 2, 71.999, "6'")]
    [InlineData(UnitFormat.Imperial, 2, -0.001, "0'")]
    [InlineData(UnitFormat.FractionalInches, 2, -0.001, "0\"")]
    public void Format_CarriesRoundedInchesAndDropsALoneSign(UnitFormat format, int precision, double inches, string expected)
    {
        Assert.Equal(expected, Format(Unit(VisualUnitType.eLength, format), inches * 0.0254, precision));
    }

    /// <summary>
    /// ParseWhichEverFormat detects the format of the text itself, whatever the unit's own format.
    /// Imperial input is rewritten at precision 4 and decimal input gets empty text. For example,
    /// "62 63/64" rounds to 15.75/16, which carries to "63\"", while its SI value keeps 62.984375
    /// inches.
    /// </summary>
    [Theory]
    [InlineData(UnitFormat.Imperial, "5' 3 5/16\"", UnitFormatCs.eImperialArchitectural, "5' 3 5/16\"")]
    [InlineData(UnitFormat.Imperial, "5 3 5/16", UnitFormatCs.eImperialArchitectural, "5' 3 5/16\"")]
    [InlineData(UnitFormat.Decimal, "5' 3.3125\"", UnitFormatCs.eImperialEngineering, "5' 3.3125\"")]
    [InlineData(UnitFormat.FractionalInches, "63 5/16", UnitFormatCs.eFractionalInches, "63 5/16\"")]
    [InlineData(UnitFormat.Decimal, "1608.1375 mm", UnitFormatCs.eDecimal, "")]
    [InlineData(UnitFormat.Imperial, "5'3\"", UnitFormatCs.eImperialEngineering, "5' 3.0000\"", 63.0)]
    [InlineData(UnitFormat.ImperialDecimal, "5'3.5\"", UnitFormatCs.eImperialEngineering, "5' 3.5000\"", 63.5)]
    [InlineData(UnitFormat.Imperial, "-2'", UnitFormatCs.eDecimal, "", -24.0)]
    [InlineData(UnitFormat.FractionalInches, "62 63/64", UnitFormatCs.eFractionalInches, "63\"", 62.984375)]
    public void Parse_EachFormatBackToSI(UnitFormat unitFormat, string text, UnitFormatCs expectedFormat, string expectedText, double inches = 63.3125)
    {
        VisualUnitCs unit = Unit(VisualUnitType.eLength, unitFormat);
        double valueSI = 0, valueVisual = 0;
        string textImperial = "";
        UnitFormatCs format = UnitFormatCs.eDecimal;

        Assert.True(unit.ParseWhichEverFormat(text, 4, ref valueSI, ref valueVisual, ref textImperial, ref format));

        Assert.Equal(expectedFormat, format);
        // The SI values are compared in metres to 9 decimal places.
        Assert.Equal(inches * 0.0254, valueSI, 9);
        Assert.Equal(expectedText, textImperial);
    }

    [Fact]
    public void Parse_ReadsBackTheWholeFeetItWrites()
    {
        VisualUnitCs unit = Unit(VisualUnitType.eLength, UnitFormat.Imperial);
        double valueSI = 0;
        // 3.6576 m is exactly 144 inches, so it is written as "12'" with no inch part, and reading
        // that text back must return the same SI value.
        string text = unit.GetStringFromSI(3.6576);

        Assert.Equal("12'", text);
        Assert.True(unit.GetSIFromString(text, ref valueSI));
        Assert.Equal(3.6576, valueSI, 9);
    }

    /// <summary>
    /// Rejected inputs include a doubled foot mark, a number after the inch mark, a zero
    /// denominator and a fraction ahead of the whole inches. Decimal feet followed by inches,
    /// non-numeric text, and two bare numbers under fractional inches are rejected too.
    /// </summary>
    [Theory]
    [InlineData("5'' 3")]
    [InlineData("5' 3\" 1")]
    [InlineData("3/0\"")]
    [InlineData("5' 1/2 3\"")]
    [InlineData("5.5' 3\"")]
    [InlineData("abc")]
    [InlineData("5 3", UnitFormat.FractionalInches)]
    public void Parse_InvalidTextIsRejected(string text, UnitFormat format = UnitFormat.Imperial)
    {
        // 42 acts as a sentinel: a rejected text must leave valueSI untouched.
        double valueSI = 42;
        Assert.False(Unit(VisualUnitType.eLength, format).GetSIFromString(text, ref valueSI));
        Assert.Equal(42, valueSI);
    }

    [Fact]
    public void SlopeScale_ShowsAnglesAsPercentAndReadsThemBack()
    {
        // The slope scale shows an angle as its tangent in percent: tan(0.1) ≈ 0.10033 gives
        // "10.03 %", and "100 %" reads back as atan(1) = π/4 with a visual value of 100.
        VisualUnitCs angle = Unit(VisualUnitType.eAngle, scale: UnitScale.eSlope);
        Assert.Equal("10.03 %", angle.GetStringFromSI(0.1));

        double valueSI = 0, valueVisual = 0;
        Assert.True(angle.ParseDecimal("100 %", ref valueSI, ref valueVisual));
        Assert.Equal(Math.PI / 4, valueSI, 9);
        Assert.Equal(100, valueVisual);
    }

    [Fact]
    public void GuiUnitManager_ChangesAreSavedAndReloaded()
    {
        // The same GUI manager object comes back on every call, so changes made here are shared
        // with all other users of it in this process.
        UnitManagerCs gui = UnitManagerCs.GetGuiUnitManager();
        Assert.Same(gui, UnitManagerCs.GetGuiUnitManager());
        gui.ChangeScale(VisualUnitTypeCs.eSmallLengths, UnitScaleCs.eCm);
        // The force scale comes after cm, and later assertions still show cm, so a scale of the
        // wrong kind leaves the unit unchanged.
        gui.ChangeScale(VisualUnitTypeCs.eSmallLengths, UnitScaleCs.eKN); // a force scale does not fit a length
        gui.ChangePrecision(VisualUnitTypeCs.eSmallLengths, 3);
        gui.ChangeFormat(VisualUnitTypeCs.eReinforcementCover, UnitFormatCs.eImperialArchitectural);

        // The GUI shows 0.05 m as "5.000 cm" at precision 3, and the design-code form puts "50.0
        // mm" before the GUI value, joined by " = ".
        Assert.Equal("5.000 cm", VisualUnitFormatCs.FormatByGui(0.05, (int)VisualUnitTypeCs.eSmallLengths));
        Assert.Equal("50.0 mm = 5.000 cm", VisualUnitFormatCs.FormatByDesignCodeAndGui(0.05, (int)VisualUnitTypeCs.eSmallLengths));
        // 0.0508 m is exactly 2 inches, shown in architectural format with no feet part.
        Assert.Equal("2\"", gui.GetVisualUnit(VisualUnitTypeCs.eReinforcementCover).GetStringFromSI(0.0508));
        Assert.True(gui.SaveConfiguration());

        // The saved file is read from Home/config/Welvidex/Units.cfg, which works only because
        // Setup pointed XDG_CONFIG_HOME there.
        UnitManager* reloaded = UnitManager.Create(Path.Combine(Setup.Home, "config", "Welvidex", "Units.cfg"));
        VisualUnit* small = reloaded->GetVisualUnit(VisualUnitType.eSmallLengths);
        Assert.Equal(UnitScale.eCm, small->GetScaleId());
        Assert.Equal(3, small->GetPrecision());
        // Architectural format set on the managed side reads back as UnitFormat.Imperial on the
        // native side.
        Assert.Equal(UnitFormat.Imperial, reloaded->GetVisualUnit(VisualUnitType.eReinforcementCover)->Format());
    }
}

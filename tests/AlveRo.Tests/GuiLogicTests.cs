using AlveRo.Gui;
using Welvidex.Bim.Tools.Managed;
using Xunit;

namespace AlveRo.Tests;

public class GuiLogicTests
{
    [Fact]
    public void SuperTooltipData_EncodesAndDecodesTokens()
    {
        // Each token runs to the next token or the end, so "Long text" stops at "<P>".
        var data = new SuperTooltipData(1, "<H>Title<S>Short<L>Long text<P>C:/img.png");
        Assert.Equal(("Title", "Short", "Long text", "C:/img.png"), (data.Header, data.ShortDesc, data.LongDesc, data.Picture));
        Assert.Equal("Long text", SuperTooltipData.ExtractToken("<H>Title<L>Long text<P>x", "<L>"));
        // A token that is absent gives an empty string, not null.
        Assert.Equal("", SuperTooltipData.ExtractToken("<H>Title", "<P>"));

        data.Picture = "";
        data.LongDesc = "";
        // Empty fields are left out of the encoding, not written as bare tokens.
        Assert.Equal("<H>Title<S>Short", data.EncodeData());
        data.Header = "";
        // With only the short description left, the encoding is the plain text, so it carries no
        // tokens.
        Assert.Equal("Short", data.EncodeData());
        Assert.False(SuperTooltipData.HasTokens(data.EncodeData()));

        // Text without tokens is taken whole as the short description, with an empty header.
        var plain = new SuperTooltipData(1, "Just a tooltip");
        Assert.Equal(("", "Just a tooltip"), (plain.Header, plain.ShortDesc));
    }

    [Fact]
    public void AlphanumComparator_SortsNumbersByValue()
    {
        var items = new List<string> { "a10", "a2", "b1", "a1b", "a1" };
        items.Sort(new AlphanumComparatorFastString());
        // Digit runs compare by value ("a2" before "a10"), and "a1" comes before "a1b" as its
        // prefix.
        Assert.Equal(["a1", "a1b", "a2", "a10", "b1"], items);
        // A null argument compares as equal rather than throwing.
        Assert.Equal(0, new AlphanumComparatorFastString().Compare(null, "a"));
    }

    [Fact]
    public void AlphanumComparator_SortsDigitRunsLongerThanAnInt()
    {
        // Digit runs of 14 and 24 digits do not fit an int, and the 24-digit one not a long, yet
        // they still sort by value.
        var items = new List<string> { "log_20240115093000.txt", "log_9.txt", "log_20231231235959.txt", "id 123456789012345678901234" };
        items.Sort(new AlphanumComparatorFastString());
        Assert.Equal(["id 123456789012345678901234", "log_9.txt", "log_20231231235959.txt", "log_20240115093000.txt"], items);
    }

    [Fact]
    public void UnitControlText_RoundTripsThroughTheGuiUnit()
    {
        VisualUnitCs unit = UnitManagerCs.GetGuiUnitManager().GetVisualUnit(VisualUnitTypeCs.VUT_DISTANCE);
        Assert.Equal(UnitTypeCs.UT_REAL, unit.RealUnitType());
        Assert.Equal(UnitFormatCs.UNF_DECIMAL, unit.Format());

        // 1.25 m in millimetres is 1250; precision 1 gives one decimal place.
        string text = unit.SI2Decimal(valueSI: 1.25, precision: 1);
        Assert.Equal("1250.0 mm", text);
        double valueSI = 0;
        Assert.True(unit.GetSIFromString(text, ref valueSI));
        Assert.Equal(1.25, valueSI, 9);
        // A comma is not taken as the decimal separator here, so parsing fails.
        Assert.False(unit.GetSIFromString("12,5 mm", ref valueSI));

        // Asking for Integer gives a unit that reports itself as VUT_SIMPLE.
        VisualUnitCs simple = UnitManagerCs.GetGuiUnitManager().GetVisualUnit(VisualUnitTypeCs.Integer);
        Assert.Equal(VisualUnitTypeCs.VUT_SIMPLE, simple.GetVisualUnitType());
        Assert.Equal("42", simple.GetStringFromSI(42));
    }
}

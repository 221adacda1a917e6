// Example: format a length in each unit format and read typed text back, with Welvidex.Bim.Tools.
// Usage: dotnet run --project examples/Units.Example [-- "<text to parse>"]
using Welvidex.Bim.Tools.Managed;

UnitManagerCs units = UnitManagerCs.GetGuiUnitManager();
VisualUnitCs length = units.GetVisualUnit(VisualUnitTypeCs.eLength);
double metres = 1.6081375;

foreach (UnitFormatCs format in new[] { UnitFormatCs.eDecimal, UnitFormatCs.eImperialEngineering,
             UnitFormatCs.eImperialArchitectural, UnitFormatCs.eFractionalInches })
{
    units.ChangeFormat(VisualUnitTypeCs.eLength, format);
    units.ChangePrecision(VisualUnitTypeCs.eLength, format == UnitFormatCs.eDecimal ? 1 : 4);
    Console.WriteLine($"{format,-24} {length.GetStringFromSI(metres)}");
}

string text = args.Length > 0 ? args[0] : "5' 3 5/16\"";
double valueSI = 0;
Console.WriteLine(length.GetSIFromString(text, ref valueSI)
    ? $"\"{text}\" = {valueSI} m"
    : $"\"{text}\" is not a length");

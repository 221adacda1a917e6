/*
 * Maps each ApplicationType value to a fixed display string through a single switch expression.
 * Any value not listed there, including out-of-range casts of the enum, gets the fallback text
 * instead of an exception. The method is a plain static call, so callers pass the enum explicitly.
 */
using Welvidex.AIAssistant.Translations;

namespace Welvidex.AIAssistant.Core;

/// <summary>
/// Extension methods for ApplicationType.
/// </summary>
public static class ApplicationTypeExtensions
{
    /// <summary>
    /// Gets the display name for the application type.
    /// </summary>
    /// <param name="appType">The ApplicationType.</param>
    /// <returns>Display name.</returns>
    public static String GetApplicationTypeName(ApplicationType appType)
    {
        // The strings are literals and are not passed through a translator. Several differ from
        // their member names: for example kADSteelConnection yields "RCS" and kADRCBeamApp yields
        // "RC Beam", with a space.
        return appType switch
                                {
            ApplicationType.kAdvanceCad => "AdvanceCad",
            ApplicationType.kAdvanceDesign => "AdvanceDesign",
            ApplicationType.kIdeate => "Ideate",
            ApplicationType.kPP4AS => "PP4AS",
            ApplicationType.kMWF => "MWF",
            ApplicationType.kCadkon => "Cadkon",
            ApplicationType.kPP4P3D => "PP4P3D",
            ApplicationType.kAdvanceWorkshop => "AdvanceWorkshop",
            ApplicationType.kRevitPowerPack => "RevitPowerPack",
            ApplicationType.kADSteelConnection => "RCS",
            ApplicationType.kADRCBeamApp => "RC Beam",
            ApplicationType.kADRCBuilding => "RC Building",
            ApplicationType.kADRCColumnApp => "RC Column",
            ApplicationType.kADRCFootingApp => "RC Footing",
            ApplicationType.kADRCMasonryWallApp => "RC Masonry Wall",
            ApplicationType.kADRCRailigApp => "RC Railing",
            ApplicationType.kADRCRetainingWallApp => "RC Retaining Wall",
            ApplicationType.kADRCSlabApp => "RC Slab",
            ApplicationType.kADRCTrussApp => "RC Truss",
            ApplicationType.kADRCWallApp => "RC Wall",
            _ => "Unknown application"
        };

    }
}

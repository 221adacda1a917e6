/*
 * Lists the application kinds a configuration can name, each pinned to an explicit integer from 0
 * to 20.
 */
namespace Welvidex.AIAssistant.Contracts;

public enum ApplicationType
{
    /// <summary>
    /// Zero is the enum default, so an ApplicationType that is never assigned reads as kNotSet.
    /// </summary>
    kNotSet = 0,
    kAdvanceCad = 1,
    kAdvanceDesign = 2,
    kIdeate = 3,
    PP4AS = 4,
    MWF = 5,
    kCadkon = 6,
    PP4P3D = 7,
    kRevitPowerPack = 8,
    kAdvanceWorkshop = 9,
    kADSteelConnection = 10,
    kADRCBeamApp = 11,
    kADRCBuilding = 12,
    kADRCColumnApp = 13,
    kADRCFootingApp = 14,
    kADRCMasonryWallApp = 15,
    kADRCRailigApp = 16,
    kADRCRetainingWallApp = 17,
    kADRCSlabApp = 18,
    kADRCTrussApp = 19,
    kADRCWallApp = 20,
};

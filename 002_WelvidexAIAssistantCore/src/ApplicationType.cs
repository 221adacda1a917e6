/*
 * Lists application kinds with no explicit values, so each member's number follows its position in
 * the declaration.
 */
namespace Welvidex.AIAssistant.Core
{
    public enum ApplicationType
    {
        /// <summary>
        /// Being first, this member is zero, so default(ApplicationType) equals it; inserting or
        /// reordering members shifts every later value.
        /// </summary>
        kNotSet,
        kAdvanceCad,
        kAdvanceDesign,
        kIdeate,
        kPP4AS,
        kMWF,
        kCadkon,
        kPP4P3D,
        kRevitPowerPack,
        kAdvanceWorkshop,
        kADSteelConnection,
        kADRCBeamApp,
        kADRCBuilding,
        kADRCColumnApp,
        kADRCFootingApp,
        kADRCMasonryWallApp,
        kADRCRailigApp,
        kADRCRetainingWallApp,
        kADRCSlabApp,
        kADRCTrussApp,
        kADRCWallApp,
    }
}

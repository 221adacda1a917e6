using Welvidex.Bim.Tools.Native;

namespace Welvidex.Bim.Tools.Managed
{
    // The managed faces of the native unit enums: the numbers are the native ones, and the other
    // names that callers use stand beside them as aliases.

    public enum UnitTypeCs
    {
        /// <summary>
        /// The numbers are the native ones, so values cast directly between the managed and native
        /// enums.
        /// </summary>
        eUnitLength = UnitType.eUnitLength,
        /// <summary>A real value that the imperial formats apply to.</summary>
        UT_REAL = eUnitLength,
        eUnitArea = UnitType.eUnitArea,
        eUnitVolume = UnitType.eUnitVolume,
        eUnitLength4 = UnitType.eUnitLength4,
        eUnitAngle = UnitType.eUnitAngle,
        eUnitAdim = UnitType.eUnitAdim,
        eUnitForce = UnitType.eUnitForce,
        eUnitMoment = UnitType.eUnitMoment,
        eUnitStress = UnitType.eUnitStress,
        eUnitLinearForce = UnitType.eUnitLinearForce,
        eUnitLinearMoment = UnitType.eUnitLinearMoment,
        eUnitRotationalStiffness = UnitType.eUnitRotationalStiffness,
        eUnitMassDensity = UnitType.eUnitMassDensity,
        eUnitWeightDensity = UnitType.eUnitWeightDensity,
        eUnitMassPerArea = UnitType.eUnitMassPerArea,
        eUnitMass = UnitType.eUnitMass,
        eUnitAcceleration = UnitType.eUnitAcceleration,
        eUnitAreaPerLength = UnitType.eUnitAreaPerLength,
        eUnitInteger = UnitType.eUnitInteger,
    }

    /// <summary>
    /// The managed names differ from the native ones.
    /// </summary>
    public enum UnitFormatCs
    {
        eDecimal = UnitFormat.Decimal,
        /// <summary>
        /// Engineering is the native ImperialDecimal, which VisualUnitCs formats as feet and
        /// decimal inches.
        /// </summary>
        eImperialEngineering = UnitFormat.ImperialDecimal,
        /// <summary>
        /// Architectural is the native Imperial, which is formatted as feet and fractional inches.
        /// </summary>
        eImperialArchitectural = UnitFormat.Imperial,
        eFractionalInches = UnitFormat.FractionalInches,
        /// <summary>
        /// The UNF names are aliases: a value cast from native matches both names, and
        /// Enum.GetValues lists it twice.
        /// </summary>
        UNF_DECIMAL = eDecimal,
        UNF_ENGINEERING = eImperialEngineering,
        UNF_ARCHITECTURAL = eImperialArchitectural,
        UNF_FRACTIONALINCHES = eFractionalInches,
    }

    /// <summary>
    /// The scale of a value, in which it is shown, as opposed to the kind of quantity in
    /// UnitTypeCs.
    /// </summary>
    public enum UnitScaleCs
    {
        eAdim_ = UnitScale.eAdim_,
        eM = UnitScale.eM, eCm = UnitScale.eCm, eMm = UnitScale.eMm, eFt = UnitScale.eFt, eIn = UnitScale.eIn,
        eM2 = UnitScale.eM2, eCm2 = UnitScale.eCm2, eMm2 = UnitScale.eMm2, eFt2 = UnitScale.eFt2, eIn2 = UnitScale.eIn2,
        eM3 = UnitScale.eM3, eCm3 = UnitScale.eCm3, eMm3 = UnitScale.eMm3,
        eM4 = UnitScale.eM4, eCm4 = UnitScale.eCm4, eMm4 = UnitScale.eMm4,
        eRad = UnitScale.eRad, eDeg = UnitScale.eDeg, eSlope = UnitScale.eSlope,
        ePercent = UnitScale.ePercent, ePermille = UnitScale.ePermille,
        eN = UnitScale.eN, eKN = UnitScale.eKN,
        eNm = UnitScale.eNm, eKNm = UnitScale.eKNm,
        ePa = UnitScale.ePa, eKPa = UnitScale.eKPa, eMPa = UnitScale.eMPa,
        eNPerM = UnitScale.eNPerM, eKNPerM = UnitScale.eKNPerM,
        eNmPerM = UnitScale.eNmPerM, eKNmPerM = UnitScale.eKNmPerM,
        eNmPerRad = UnitScale.eNmPerRad, eKNmPerRad = UnitScale.eKNmPerRad,
        eKgPerM3 = UnitScale.eKgPerM3, eKNPerM3 = UnitScale.eKNPerM3, eKgPerM2 = UnitScale.eKgPerM2,
        eKg = UnitScale.eKg, eT = UnitScale.eT,
        eMPerS2 = UnitScale.eMPerS2,
        eCm2PerM = UnitScale.eCm2PerM, eMm2PerM = UnitScale.eMm2PerM,
    }

    /// <summary>
    /// Which setting of the unit a value uses. Several settings can share one UnitTypeCs.
    /// </summary>
    public enum VisualUnitTypeCs
    {
        eLength = VisualUnitType.eLength,
        eSmallLengths = VisualUnitType.eSmallLengths,
        eSectionProperty = VisualUnitType.eSectionProperty,
        eDisplacement = VisualUnitType.eDisplacement,
        eArea = VisualUnitType.eArea,
        eSection = VisualUnitType.eSection,
        eSectionModulus = VisualUnitType.eSectionModulus,
        eVolume = VisualUnitType.eVolume,
        eInertiaMoment = VisualUnitType.eInertiaMoment,
        eAngle = VisualUnitType.eAngle,
        eAdim = VisualUnitType.eAdim,
        ePercent = VisualUnitType.ePercent,
        ePermille = VisualUnitType.ePermille,
        eForce = VisualUnitType.eForce,
        eMoment = VisualUnitType.eMoment,
        eConstraint = VisualUnitType.eConstraint,
        eAreaForce = VisualUnitType.eAreaForce,
        eLinearMoment = VisualUnitType.eLinearMoment,
        eLinearForce = VisualUnitType.eLinearForce,
        eDisplacementStiffness = VisualUnitType.eDisplacementStiffness,
        eRotationalStiffness = VisualUnitType.eRotationalStiffness,
        eReinforcementLength = VisualUnitType.eReinforcementLength,
        eReinforcementSpacing = VisualUnitType.eReinforcementSpacing,
        eReinforcementCover = VisualUnitType.eReinforcementCover,
        eBarDiameter = VisualUnitType.eBarDiameter,
        eReinforcementArea = VisualUnitType.eReinforcementArea,
        eReinforcementAreaUnitLength = VisualUnitType.eReinforcementAreaUnitLength,
        eCrackWidth = VisualUnitType.eCrackWidth,
        eMassDensity = VisualUnitType.eMassDensity,
        eVisualUnitWeight = VisualUnitType.eVisualUnitWeight,
        eMassUnitArea = VisualUnitType.eMassUnitArea,
        eMass = VisualUnitType.eMass,
        eAcceleration = VisualUnitType.eAcceleration,
        eSchemaReinforcementLength = VisualUnitType.eSchemaReinforcementLength,
        eSchemaBendingRadius = VisualUnitType.eSchemaBendingRadius,
        eSchemaHookAngle = VisualUnitType.eSchemaHookAngle,
        eLevelAltitude = VisualUnitType.eLevelAltitude,
        eReinforcementLengthAnnotation = VisualUnitType.eReinforcementLengthAnnotation,
        eReinforcementSpacingAnnotation = VisualUnitType.eReinforcementSpacingAnnotation,
        eSimple = VisualUnitType.eSimple,
        /// <summary>
        /// VUT_DISTANCE, Length and DistanceOrDimension are all eLength, and Integer is eSimple.
        /// Parsing any of these names gives the shared value, and Enum.GetName may return any of
        /// them.
        /// </summary>
        VUT_DISTANCE = eLength,
        Length = eLength,
        DistanceOrDimension = eLength,
        VUT_SIMPLE = eSimple,
        Integer = eSimple,
        /// <summary>
        /// Rebar means bar diameter, not reinforcement length.
        /// </summary>
        Rebar = eBarDiameter,
    }
}

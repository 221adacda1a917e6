namespace Welvidex.Bim.Tools.Native
{
    /// <summary>Physical quantity of a unit; the numbers are those of UnitTypeCs.</summary>
    public enum UnitType
    {
        eUnitLength = 0,
        eUnitArea,
        eUnitVolume,
        eUnitLength4,
        eUnitAngle,
        eUnitAdim,
        eUnitForce,
        eUnitMoment,
        eUnitStress,
        eUnitLinearForce,
        eUnitLinearMoment,
        eUnitRotationalStiffness,
        eUnitMassDensity,
        eUnitWeightDensity,
        eUnitMassPerArea,
        eUnitMass,
        eUnitAcceleration,
        eUnitAreaPerLength,
        eUnitInteger,
    }

    /// <summary>How a value is written; the numbers are those of UnitFormatCs.</summary>
    public enum UnitFormat
    {
        Decimal = 0,
        /// <summary>Feet and decimal inches.</summary>
        ImperialDecimal = 1,
        /// <summary>Feet and fractional inches.</summary>
        Imperial = 2,
        FractionalInches = 3,
    }

    /// <summary>The scales a value can be shown in; the numbers are those of UnitScaleCs.</summary>
    public enum UnitScale
    {
        eAdim_ = 0,
        eM, eCm, eMm, eFt, eIn,
        eM2, eCm2, eMm2, eFt2, eIn2,
        eM3, eCm3, eMm3,
        eM4, eCm4, eMm4,
        eRad, eDeg, eSlope,
        ePercent, ePermille,
        eN, eKN,
        eNm, eKNm,
        ePa, eKPa, eMPa,
        eNPerM, eKNPerM,
        eNmPerM, eKNmPerM,
        eNmPerRad, eKNmPerRad,
        eKgPerM3, eKNPerM3, eKgPerM2,
        eKg, eT,
        eMPerS2,
        eCm2PerM, eMm2PerM,
    }

    /// <summary>The kinds of value the program shows; the numbers are those of VisualUnitTypeCs.</summary>
    public enum VisualUnitType
    {
        eLength = 0, eSmallLengths, eSectionProperty, eDisplacement, eArea, eSection, eSectionModulus, eVolume,
        eInertiaMoment, eAngle, eAdim, ePercent, ePermille, eForce, eMoment, eConstraint, eAreaForce,
        eLinearMoment, eLinearForce, eDisplacementStiffness, eRotationalStiffness, eReinforcementLength,
        eReinforcementSpacing, eReinforcementCover, eBarDiameter, eReinforcementArea,
        eReinforcementAreaUnitLength, eCrackWidth, eMassDensity, eVisualUnitWeight, eMassUnitArea, eMass,
        eAcceleration, eSchemaReinforcementLength, eSchemaBendingRadius, eSchemaHookAngle, eLevelAltitude,
        eReinforcementLengthAnnotation, eReinforcementSpacingAnnotation,
        /// <summary>Whole numbers without unit.</summary>
        eSimple,
    }

    /// <summary>A unit of one physical quantity; its first int is the unit type.</summary>
    public struct Unit
    {
        public UnitType Type;
    }

    /// <summary>Scale names and factors: a value in a scale is the SI value times the factor.</summary>
    public static class UnitScales
    {
        /// <summary>The factor that marks slope mode: the SI value is an angle and is shown as percent.</summary>
        public const double SlopeFactor = 123454321.0;

        private static readonly (UnitType Type, string Name, double Factor)[] table =
        {
            (UnitType.eUnitAdim, "", 1.0),
            (UnitType.eUnitLength, "m", 1.0), (UnitType.eUnitLength, "cm", 100.0), (UnitType.eUnitLength, "mm", 1000.0),
            (UnitType.eUnitLength, "ft", 1.0 / 0.3048), (UnitType.eUnitLength, "in", 1.0 / 0.0254),
            (UnitType.eUnitArea, "m²", 1.0), (UnitType.eUnitArea, "cm²", 1e4), (UnitType.eUnitArea, "mm²", 1e6),
            (UnitType.eUnitArea, "ft²", 1.0 / (0.3048 * 0.3048)), (UnitType.eUnitArea, "in²", 1.0 / (0.0254 * 0.0254)),
            (UnitType.eUnitVolume, "m³", 1.0), (UnitType.eUnitVolume, "cm³", 1e6), (UnitType.eUnitVolume, "mm³", 1e9),
            (UnitType.eUnitLength4, "m4", 1.0), (UnitType.eUnitLength4, "cm4", 1e8), (UnitType.eUnitLength4, "mm4", 1e12),
            (UnitType.eUnitAngle, "rad", 1.0), (UnitType.eUnitAngle, "°", 180.0 / System.Math.PI), (UnitType.eUnitAngle, "%", SlopeFactor),
            (UnitType.eUnitAdim, "%", 100.0), (UnitType.eUnitAdim, "‰", 1000.0),
            (UnitType.eUnitForce, "N", 1.0), (UnitType.eUnitForce, "kN", 1e-3),
            (UnitType.eUnitMoment, "N·m", 1.0), (UnitType.eUnitMoment, "kN·m", 1e-3),
            (UnitType.eUnitStress, "Pa", 1.0), (UnitType.eUnitStress, "kPa", 1e-3), (UnitType.eUnitStress, "MPa", 1e-6),
            (UnitType.eUnitLinearForce, "N/m", 1.0), (UnitType.eUnitLinearForce, "kN/m", 1e-3),
            (UnitType.eUnitLinearMoment, "N·m/m", 1.0), (UnitType.eUnitLinearMoment, "kN·m/m", 1e-3),
            (UnitType.eUnitRotationalStiffness, "N·m/rad", 1.0), (UnitType.eUnitRotationalStiffness, "kN·m/rad", 1e-3),
            (UnitType.eUnitMassDensity, "kg/m³", 1.0), (UnitType.eUnitWeightDensity, "kN/m³", 1e-3),
            (UnitType.eUnitMassPerArea, "kg/m²", 1.0),
            (UnitType.eUnitMass, "kg", 1.0), (UnitType.eUnitMass, "t", 1e-3),
            (UnitType.eUnitAcceleration, "m/s²", 1.0),
            (UnitType.eUnitAreaPerLength, "cm²/m", 1e4), (UnitType.eUnitAreaPerLength, "mm²/m", 1e6),
        };

        public static bool IsDefined(UnitScale scale) => (uint)scale < (uint)table.Length;

        public static UnitType TypeOf(UnitScale scale) => table[(int)scale].Type;

        public static string Name(UnitScale scale) => table[(int)scale].Name;

        public static double Factor(UnitScale scale) => table[(int)scale].Factor;
    }

    /// <summary>
    /// The settings of one kind of value: its unit, scale, format and precision. Lives in native
    /// memory owned by its UnitManager.
    /// </summary>
    public struct VisualUnit
    {
        public Unit Unit;
        internal VisualUnitType visualUnitType;
        internal UnitScale scale;
        internal UnitFormat format;
        internal int precision;
        internal bool removeTrailingZeros;

        public int GetPrecision() => precision;

        public UnitFormat Format() => format;

        public UnitType RealUnitType() => Unit.Type;

        public VisualUnitType GetVisualUnitType() => visualUnitType;

        public UnitScale GetScaleId() => scale;

        public string GetScaleName() => UnitScales.Name(scale);

        public double GetMetricsFactor() => UnitScales.Factor(scale);

        public void EnableTrailingZerosRemoval(bool bRemoveTrailingZeros) => removeTrailingZeros = bRemoveTrailingZeros;

        public bool RemovesTrailingZeros() => removeTrailingZeros;
    }
}

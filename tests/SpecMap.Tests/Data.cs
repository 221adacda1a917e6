/*
 * Builds, once per test run, the spec and catalog files the tests read, each static field holding
 * the path Setup returns for its file. Each Item gives class, family id, ISO key, ISO type, unit
 * and port sizes.
 */
namespace SpecMap.Tests;

/// <summary>The specs and catalogs the jobs run on, written once.</summary>
internal static class Data
{
    public static readonly string SpecCatalog = Setup.Catalog("SpecCat", new Item("Flange", "SF", "FLWN", "FLANGE", "in", 2));
    /// <summary>
    /// RefCat holds two CF flange sizes, 2 and 4 in; the job tests load it as a reference catalog
    /// and write its parts into a spec.
    /// </summary>
    public static readonly string RefCatalog = Setup.Catalog("RefCat", new Item("Flange", "CF", "FLWN", "FLANGE", "in", 2), new Item("Flange", "CF", "FLWN", "FLANGE", "in", 4));

    /// <summary>
    /// E1 elbows in 2 and 4 in, tee R1 of 4x4x2 in, flange F1 tied by CatalogId to SpecCat, and
    /// gasket G1. Target has no flange, so F1 has no family there.
    /// </summary>
    public static readonly string Source = Setup.Spec("Source",
        new Item("Elbow", "E1", "ELBW", "ELBOW", "in", 2, 2) { Angle = "90" },
        new Item("Elbow", "E1", "ELBW", "ELBOW", "in", 4, 4) { Angle = "90" },
        new Item("Tee", "R1", "TEBW", "TEE", "in", 4, 4, 2),
        new Item("Flange", "F1", "FLWN", "FLANGE", "in", 2) { CatalogId = "SpecCat" },
        new Item("Gasket", "G1", "GKFL", "GASKET", "in", 2));

    /// <summary>
    /// Each Target family differs from E1 or R1 in one trait: M9 is metric, E45 is at 45°, S9 has
    /// the key ELSW, and MT holds three metric tees that differ only in branch size.
    /// </summary>
    public static readonly string Target = Setup.Spec("Target",
        new Item("Elbow", "E9", "ELBW", "ELBOW", "in", 2, 2) { Angle = "90" },
        new Item("Elbow", "E9", "ELBW", "ELBOW", "in", 4, 4) { Angle = "90" },
        new Item("Elbow", "M9", "ELBW", "ELBOW", "mm", 50, 50) { Angle = "90" },
        new Item("Elbow", "M9", "ELBW", "ELBOW", "mm", 100, 100) { Angle = "90" },
        new Item("Elbow", "E45", "ELBW", "ELBOW", "in", 2, 2) { Angle = "45" },
        new Item("Elbow", "E45", "ELBW", "ELBOW", "in", 6, 6) { Angle = "45" },
        new Item("Elbow", "S9", "ELSW", "ELBOW", "in", 2, 2) { Angle = "90" },
        new Item("Elbow", "S9", "ELSW", "ELBOW", "in", 4, 4) { Angle = "90" },
        new Item("Tee", "R9", "TEBW", "TEE", "in", 4, 4, 2),
        new Item("Tee", "MT", "TEBW", "TEE", "mm", 100, 100, 80),
        new Item("Tee", "MT", "TEBW", "TEE", "mm", 100, 100, 100),
        new Item("Tee", "MT", "TEBW", "TEE", "mm", 100, 100, 50));
}

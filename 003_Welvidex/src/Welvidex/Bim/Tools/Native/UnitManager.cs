/*
 * Keeps the display settings of every visual unit type in one unmanaged array, indexed by the
 * type's number. Create seeds each entry from Defaults and then applies a configuration file over
 * them. Every change, including each line read from the file, passes through the same Change*
 * checks. SaveConfiguration writes the entries back in the same five-field form that
 * LoadConfiguration parses. UnitManagerCs_Module creates two instances lazily. The GUI one has a
 * file path under the user's application data. The design-code one has no path, so it stays at the
 * defaults, and saving it returns false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Welvidex.Bim.Tools.Native
{
    /// <summary>
    /// Holds one VisualUnit per VisualUnitType in native memory and keeps their settings in a
    /// configuration file, one line per visual unit: "type scale format precision removeZeros".
    /// </summary>
    public unsafe struct UnitManager
    {
        /// <summary>
        /// eSimple is the last VisualUnitType and numbering starts at 0, so this is 40 entries, and
        /// Defaults must list 40 pairs in VisualUnitType order.
        /// </summary>
        private const int Count = (int)VisualUnitType.eSimple + 1;

        private VisualUnit* units;
        private std.wstring configPath;

        /// <summary>Creates a manager with the default settings, then reads the file at configPath, if any.</summary>
        public static UnitManager* Create(string configPath)
        {
            // The zeroed allocation leaves configPath with a null buffer. It also gives every unit
            // format 0 (Decimal) and trailing-zero removal off, since Create never sets these two
            // fields.
            UnitManager* manager = (UnitManager*)NativeMemory.AllocZeroed((nuint)sizeof(UnitManager));
            manager->units = (VisualUnit*)NativeMemory.AllocZeroed((nuint)Count, (nuint)sizeof(VisualUnit));
            for (int i = 0; i < Count; i++)
            {
                var (scale, precision) = Defaults[i];
                VisualUnit* unit = manager->units + i;
                unit->visualUnitType = (VisualUnitType)i;
                // eSimple is forced to eUnitInteger. No scale in the UnitScales table has that
                // type, so ChangeScale can never change eSimple's scale. Every other entry takes
                // its quantity from its default scale, e.g. eArea with eM2 becomes eUnitArea.
                unit->Unit.Type = i == (int)VisualUnitType.eSimple ? UnitType.eUnitInteger : UnitScales.TypeOf(scale);
                unit->scale = scale;
                unit->precision = precision;
            }
            // With a null path the manager keeps only the defaults, and its configPath stays
            // empty.
            if (configPath != null)
            {
                manager->configPath.assign(configPath);
                manager->LoadConfiguration();
            }
            return manager;
        }

        private static readonly (UnitScale Scale, int Precision)[] Defaults =
        {
            (UnitScale.eMm, 0), (UnitScale.eMm, 1), (UnitScale.eMm, 1), (UnitScale.eMm, 2), (UnitScale.eM2, 2),
            (UnitScale.eCm2, 2), (UnitScale.eCm3, 2), (UnitScale.eM3, 3), (UnitScale.eCm4, 2), (UnitScale.eDeg, 2),
            (UnitScale.eAdim_, 2), (UnitScale.ePercent, 2), (UnitScale.ePermille, 2), (UnitScale.eKN, 2),
            (UnitScale.eKNm, 2), (UnitScale.eMPa, 2), (UnitScale.eKPa, 2), (UnitScale.eKNmPerM, 2),
            (UnitScale.eKNPerM, 2), (UnitScale.eKNPerM, 2), (UnitScale.eKNmPerRad, 2), (UnitScale.eMm, 0),
            (UnitScale.eMm, 0), (UnitScale.eMm, 0), (UnitScale.eMm, 0), (UnitScale.eCm2, 2), (UnitScale.eCm2PerM, 2),
            (UnitScale.eMm, 2), (UnitScale.eKgPerM3, 0), (UnitScale.eKNPerM3, 2), (UnitScale.eKgPerM2, 2),
            (UnitScale.eKg, 2), (UnitScale.eMPerS2, 2), (UnitScale.eMm, 0), (UnitScale.eMm, 0), (UnitScale.eDeg, 0),
            (UnitScale.eM, 3), (UnitScale.eMm, 0), (UnitScale.eMm, 0), (UnitScale.eAdim_, 0),
        };

        /// <summary>
        /// The unsigned cast turns negative values into huge ones, so one comparison rejects both
        /// ends. An out-of-range type gets null.
        /// </summary>
        public VisualUnit* GetVisualUnit(VisualUnitType visualUnitType)
            => (uint)visualUnitType < Count ? units + (int)visualUnitType : null;

        /// <summary>A scale of another physical quantity than the unit's is ignored.</summary>
        public void ChangeScale(VisualUnitType visualUnitType, UnitScale scale)
        {
            VisualUnit* unit = GetVisualUnit(visualUnitType);
            // IsDefined keeps the table index in range. The type match lets eLength switch from
            // eMm to eFt but rejects eM2.
            if (unit != null && UnitScales.IsDefined(scale) && UnitScales.TypeOf(scale) == unit->RealUnitType())
            {
                unit->scale = scale;
            }
        }

        public void ChangeFormat(VisualUnitType visualUnitType, UnitFormat format)
        {
            VisualUnit* unit = GetVisualUnit(visualUnitType);
            if (unit != null)
            {
                // Any format value is stored for any unit type. For a length unit, a format other
                // than Decimal sends VisualUnitFormatCs.Format down the GetStringFromSI path.
                unit->format = format;
            }
        }

        public void ChangePrecision(VisualUnitType visualUnitType, int precision)
        {
            VisualUnit* unit = GetVisualUnit(visualUnitType);
            // A negative precision is ignored and the previous value stays. Zero is accepted.
            if (unit != null && precision >= 0)
            {
                unit->precision = precision;
            }
        }

        public bool SaveConfiguration()
        {
            // c_str on a never-assigned string allocates an empty one, so the design-code manager
            // arrives here with an empty path and returns false.
            string path = new string(configPath.c_str());
            if (path.Length == 0)
            {
                return false;
            }
            try
            {
                // The folder is created first because StreamWriter cannot create a missing
                // directory. Any I/O failure in this block ends in the catch and returns false.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                using var writer = new StreamWriter(path);
                for (int i = 0; i < Count; i++)
                {
                    VisualUnit* u = units + i;
                    // string.Join writes enum names and "True"/"False", and precision is written
                    // in the invariant culture. An example line is "eLength eMm Decimal 0 False".
                    // The field order must match LoadConfiguration.
                    writer.WriteLine(string.Join(" ", u->visualUnitType, u->scale, u->format,
                        u->precision.ToString(CultureInfo.InvariantCulture), u->removeTrailingZeros));
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Lines that do not read as a setting are skipped.</summary>
        private void LoadConfiguration()
        {
            string path = new string(configPath.c_str());
            // A missing file leaves the defaults in place.
            if (!File.Exists(path))
            {
                return;
            }
            foreach (string line in File.ReadLines(path))
            {
                // The line is split on single spaces, so doubled or trailing spaces produce more
                // than five fields and the line is skipped. Enum.TryParse also accepts numeric
                // strings.
                string[] fields = line.Split(' ');
                if (fields.Length == 5 && Enum.TryParse(fields[0], out VisualUnitType type) && Enum.TryParse(fields[1], out UnitScale scale)
                    && Enum.TryParse(fields[2], out UnitFormat format) && int.TryParse(fields[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out int precision)
                    && bool.TryParse(fields[4], out bool removeZeros))
                {
                    // File values go through the same checks as user edits, so a scale of the
                    // wrong quantity or a negative precision keeps the default.
                    ChangeScale(type, scale);
                    ChangeFormat(type, format);
                    ChangePrecision(type, precision);
                    GetVisualUnit(type)->EnableTrailingZerosRemoval(removeZeros);
                }
            }
        }
    }

    /// <summary>
    /// The process-wide unit managers: the GUI one, whose settings the user changes and saves in
    /// the application data folder, and the design-code one, which keeps the default settings.
    /// </summary>
    public static unsafe class UnitManagerCs_Module
    {
        private static UnitManager* guiUnitManager;
        private static UnitManager* designCodeUnitManager;

        public static UnitManager* GetUnitManagerByInterface()
        {
            if (guiUnitManager == null)
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // The GUI settings file is Welvidex\Units.cfg inside the user's application data
                // folder.
                guiUnitManager = UnitManager.Create(Path.Combine(folder, "Welvidex", "Units.cfg"));
            }
            return guiUnitManager;
        }

        public static UnitManager* GetDesignCodeUnitManager()
        {
            if (designCodeUnitManager == null)
            {
                // A null path means this manager never reads or writes a file.
                designCodeUnitManager = UnitManager.Create(null);
            }
            return designCodeUnitManager;
        }
    }
}

/*
 * Wraps one native visual unit, reading its precision, format, unit type and scale, and falls back
 * to fixed defaults when the pointer is null. For text entry, IdentifyFormat guesses from the
 * characters typed whether a value is decimal or one of the imperial forms. ParseWhichEverFormat
 * then sends the text to the matching parser, and GetSIFromString chains the two using the unit's
 * own precision.
 */
using Welvidex.Bim.Tools.Native;
using System;

namespace Welvidex.Bim.Tools.Managed
{
    public partial class VisualUnitCs : IDisposable
    {
        #region PrivateMembers

        unsafe private VisualUnit* pVisualUnit;

        #endregion PrivateMembers

        #region Contructor&Destructor

        /// <summary>
        /// Stores the pointer as given; UnitManagerCs creates one wrapper per unit type and caches
        /// it.
        /// </summary>
        unsafe public VisualUnitCs(VisualUnit* pSomeVisualUnit)
        {
            pVisualUnit = pSomeVisualUnit;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion Contructor&Destructor

        #region Methods

        /// <summary>
        /// A null native unit reports precision 2, the same default the ref overload writes.
        /// </summary>
        unsafe public int GetPrecision()
        {
            if (pVisualUnit == null)
            {
                return 2;
            }

            int nPrecision = pVisualUnit->GetPrecision();
            GC.KeepAlive(this);
            return nPrecision;
        }

        unsafe public void GetPrecision(ref int precision)
        {
            if (pVisualUnit == null)
            {
                precision = 2;
                return;
            }

            precision = pVisualUnit->GetPrecision();
            GC.KeepAlive(this);
        }

        unsafe public UnitFormatCs Format()
        {
            if (pVisualUnit == null)
            {
                return UnitFormatCs.eDecimal;
            }

            unsafe { UnitFormatCs format = (UnitFormatCs)pVisualUnit->Format(); GC.KeepAlive(this); return format; }
        }
        
        unsafe public UnitTypeCs RealUnitType()
        {
            if (pVisualUnit == null)
            {
                return UnitTypeCs.eUnitLength;
            }

            unsafe { UnitTypeCs uType = (UnitTypeCs)pVisualUnit->RealUnitType(); GC.KeepAlive(this); return uType; }
        }

        unsafe public VisualUnitTypeCs GetVisualUnitType()
        {
            if (pVisualUnit == null)
            {
                return VisualUnitTypeCs.eLength;
            }

            unsafe { VisualUnitTypeCs visualUType = (VisualUnitTypeCs)pVisualUnit->GetVisualUnitType(); GC.KeepAlive(this); return visualUType; }
        }

        unsafe public UnitScaleCs GetScaleId()
        {
            if (pVisualUnit == null)
            {
                return UnitScaleCs.eAdim_;
            }

            unsafe { UnitScaleCs UScale = (UnitScaleCs)pVisualUnit->GetScaleId(); GC.KeepAlive(this); return UScale; }
        }

        /// <summary>
        /// Only the decimal branch receives valueVisual, and only the imperial branches receive
        /// precision and textImperial, so the other outputs keep the caller's values.
        /// </summary>
        public bool ParseWhichEverFormat(string text, int precision, ref double valueSI, ref double valueVisual,
                ref string textImperial, ref UnitFormatCs identifiedFormat)
        {
            identifiedFormat = IdentifyFormat(text);
            switch (identifiedFormat)
            {
                case UnitFormatCs.eImperialEngineering:
                    return ParseImperialEngineering(text, precision, ref valueSI, ref textImperial);
                case UnitFormatCs.eImperialArchitectural:
                    return ParseImperialArchitectural(text, precision, ref valueSI, ref textImperial);
                case UnitFormatCs.eFractionalInches:
                    return ParseFractionalInches(text, precision, ref valueSI, ref textImperial);
                default:
                    return ParseDecimal(text, ref valueSI, ref valueVisual);
            }

        }

        /// <summary>
        /// Uses the unit's configured precision and discards the identified format, visual value
        /// and imperial text, returning only the SI value and success.
        /// </summary>
        unsafe public bool GetSIFromString(string text, ref double valueSI)
        {
            int precision = pVisualUnit->GetPrecision();
            string textImperial = "";
            double valueVisual = 0.0;
            UnitFormatCs format = UnitFormatCs.eDecimal;
            GC.KeepAlive(this);
            return ParseWhichEverFormat(text, precision, ref valueSI, ref valueVisual, ref textImperial, ref format);
        }

        /// <summary>
        /// Only length units can be imperial; all others come back as decimal. With an inch mark,
        /// text containing a slash, such as 5' 3 1/2", is architectural, and otherwise, such as 5'
        /// 3", it is engineering.
        /// </summary>
        unsafe public UnitFormatCs IdentifyFormat(string text)
        {
            if (pVisualUnit == null)
            {
                return UnitFormatCs.eDecimal;
            }

            UnitFormatCs format = (UnitFormatCs)pVisualUnit->Format();
            if (pVisualUnit->RealUnitType() != UnitType.eUnitLength)
            {
                GC.KeepAlive(this);
                return UnitFormatCs.eDecimal;
            }

            if (text.Contains("\""))
            {
                UnitFormatCs f = text.Contains("/") ? UnitFormatCs.eImperialArchitectural : UnitFormatCs.eImperialEngineering;
                GC.KeepAlive(this);
                return f;
            }

            // A leading sign is removed so that "- 12" is judged like "12".
            string imperialText = text.Trim();
            if (imperialText.StartsWith("-") || imperialText.StartsWith("+"))
            {
                imperialText = imperialText.Substring(1).TrimStart();
            }
            double dbl;
            // double.TryParse uses the current culture, so what counts as a plain number, such as
            // 12,5, depends on system settings; a plain number keeps the unit's configured format.
            if (double.TryParse(imperialText, out dbl))
            {
                GC.KeepAlive(this);
                return format; // everything is equivalent without units after a number
            }

            // A fraction without an inch mark, such as 3 1/2, stays fractional inches when that
            // format is configured and is architectural otherwise.
            if (imperialText.Contains(@"/"))
            {
                GC.KeepAlive(this);
                return format == UnitFormatCs.eFractionalInches ? format : UnitFormatCs.eImperialArchitectural;
            }
            long intVal;
            // Spaces, dots and commas are removed to test whether only digits remain: 5 3.5
            // becomes 535 and parses, while 5'3 does not.
            bool parsed = long.TryParse(imperialText.Replace(@" ", @"").Replace(@".", @"").Replace(@",", @""), out intVal);
            if (! parsed)
            {
                // A foot mark followed by more text, such as 5'3, is engineering; a trailing foot
                // mark like 5', or any other text, falls back to decimal.
                if (imperialText.Contains(@"'") && ! imperialText.EndsWith(@"'"))
                {
                    GC.KeepAlive(this);
                    return UnitFormatCs.eImperialEngineering;
                }
                return UnitFormatCs.eDecimal;
            }
            // Digits with spaces and a decimal separator, such as 5 3.5, are engineering; digits
            // and spaces alone, such as 5 3, go on to architectural or fractional inches.
            if (imperialText.Contains(@".") || imperialText.Contains(@","))
            {
                GC.KeepAlive(this);
                return UnitFormatCs.eImperialEngineering;
            }
            GC.KeepAlive(this);
            return format == UnitFormatCs.eFractionalInches ? format : UnitFormatCs.eImperialArchitectural;
        }

        /// <summary>
        /// With a null native unit the call is ignored, and RemovesTrailingZeros then reports
        /// false.
        /// </summary>
        unsafe public void EnableTrailingZerosRemoval(bool bRemoveTrailingZeros)
        {
            if (pVisualUnit == null)
            {
                return;
            }

            pVisualUnit->EnableTrailingZerosRemoval(bRemoveTrailingZeros);
            GC.KeepAlive(this);
        }

        unsafe public bool RemovesTrailingZeros()
        {
            if (pVisualUnit == null)
            {
                return false;
            }

            bool bRemovesTrailingZeros = pVisualUnit->RemovesTrailingZeros();
            GC.KeepAlive(this);
            return bRemovesTrailingZeros;
        }

        #endregion Methods

        #region StaticMembers

        private static VisualUnitCs singleInstance = null;

        #endregion StaticMembers

        #region IDisposable interface members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

            GC.KeepAlive(this);
        }

        #endregion IDisposable interface members
    }
}

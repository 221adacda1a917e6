/*
 * Reads numeric and boolean XML attribute values into caller variables, and each method returns
 * whether a value was parsed. A missing attribute or a null value leaves the ref variable
 * untouched. A present but unparsable value sets it to the type's default, because TryParse always
 * writes its out argument.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Welvidex.Bim.Tools.Managed
{
    public class DeserializeHelper
    {
        #region static methods
        /// <summary>
        /// Commas become dots before an invariant-culture parse, so "1,5" yields 1.5, while
        /// "1,000.5" turns into "1.000.5" and fails.
        /// </summary>
        public static bool TryParseDoubleAttribute(XmlNode xmlAttribute, ref double result)
        {
            if (xmlAttribute != null && xmlAttribute.Value != null)
            {
                if (double.TryParse(xmlAttribute.Value.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool TryParseSingleAttribute(XmlNode xmlAttribute, ref float result)
        {
            if (xmlAttribute != null && xmlAttribute.Value != null)
            {
                if (float.TryParse(xmlAttribute.Value.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// No comma replacement happens here; int.TryParse uses the current culture, and a value
        /// beyond Int32 range fails.
        /// </summary>
        public static bool TryParseInt32Attribute(XmlNode xmlAttribute, ref int result)
        {
            if (xmlAttribute != null && xmlAttribute.Value != null)
            {
                if (int.TryParse(xmlAttribute.Value, out result))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool TryParseInt64Attribute(XmlNode xmlAttribute, ref Int64 result)
        {
            if (xmlAttribute != null && xmlAttribute.Value != null)
            {
                if (Int64.TryParse(xmlAttribute.Value, out result))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts only "True" or "False" in any letter case, with surrounding whitespace allowed;
        /// "1" and "yes" fail.
        /// </summary>
        public static bool TryParseBoolAttribute(XmlNode xmlAttribute, ref bool result)
        {
            if (xmlAttribute != null && xmlAttribute.Value != null)
            {
                if (bool.TryParse(xmlAttribute.Value, out result))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}

using System;
using System.Globalization;
using System.Text;

namespace Welvidex.AIAssistant.Core.Models
{
    public sealed class UserInfo
    {
        private string _userId;

        /// <summary>
        /// Gets the current Windows user ID without accents.
        /// The value is computed lazily on first access and cached for subsequent reads.
        /// Non-ASCII characters are decomposed (É→E) and combining marks (accents) are removed.
        /// </summary>
        public string UserId
        {
            get
            {
                if (string.IsNullOrEmpty(_userId))
                {
                    _userId = Environment.UserName;

                    // Decompose accented characters (e.g. É → E + combining accent),
                    // then remove combining marks to obtain plain ASCII where possible.
                    var normalized = _userId.Normalize(NormalizationForm.FormD);
                    var sb = new StringBuilder(normalized.Length);
                    foreach (char c in normalized)
                    {
                        var category = CharUnicodeInfo.GetUnicodeCategory(c);
                        if (category != UnicodeCategory.NonSpacingMark)
                            sb.Append(c);
                    }
                    _userId = sb.ToString().Normalize(NormalizationForm.FormC);
                }
                return _userId;
            }
        }
    }
}

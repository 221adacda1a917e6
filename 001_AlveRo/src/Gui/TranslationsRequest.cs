/*
 * Request carrying a batch of assist translation entries, each naming a database, table and
 * column, key and value lists, the Dev text and its translation.
 */
using System.Collections.Generic;

namespace AlveRo.Gui
{
    public class TranslationsRequest : RequestBase
    {
        /// <summary>
        /// Null, not empty, until the sender assigns a list.
        /// </summary>
        public List<AssistTranslationRequest> AssistRequests { get; set; } = null;
        public static readonly string TypeName = "TranslationsRequest";

        public TranslationsRequest() : base()
        {
            RequestType = TranslationsRequest.TypeName;
        }
    }

    public class AssistTranslationRequest
    {
        public int DbId { get; set; } = 0;

        public string Database { get; set; } = null;

        public string Table { get; set; } = null;

        public string Column { get; set; } = null;

        public List<string> Keys { get; set; } = null;

        public List<object> Values { get; set; } = null;

        public string Dev { get; set; } = null;

        public string Translation { get; set; } = null;

        /// <summary>
        /// Off by default; a sender must set it explicitly.
        /// </summary>
        public bool InvalidateTranslationsInOtherLanguages { get; set; } = false;
    }
}

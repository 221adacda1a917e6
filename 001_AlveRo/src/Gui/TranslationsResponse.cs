/*
 * Response holding a list of TrqResponse entries, each with an Error Message that is null unless
 * set.
 */
using System.Collections.Generic;

namespace AlveRo.Gui
{
    public class TranslationsResponse : ResponseBase
    {
        public List<TrqResponse> Responses { get; set; } = null;

        public TranslationsResponse() : base()
        {
        }
    }

    public class TrqResponse
    {
        public Message Error { get; set; } = null;

        public TrqResponse()
        {
        }
    }
}

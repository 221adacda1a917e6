/*
 * Fields shared by every request; each new request takes its UTC creation time, in round-trip
 * format, as its MsgId.
 */
using System;

namespace AlveRo.Gui
{
    public class RequestBase
    {
        public string MsgId { get; set; }
        public string RequestType { get; set; } = null;
        public string UserEmail { get; set; }
        public string AuthCode { get; set; }

        public RequestBase()
        {
            MsgId = DateTime.UtcNow.ToString("o");
        }
    }
}

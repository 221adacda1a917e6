/*
 * Fields shared by every response, plus the Message type used for errors: Success starts true,
 * Errors starts null, and each Message is stamped with the UTC time it was created.
 */
using System;
using System.Collections.Generic;

namespace AlveRo.Gui
{
    public class ResponseBase
    {
        public string MsgId { get; set; }
        public string ResponseType { get; set; }
        public bool Success { get; set; } = true;
        public List<Message> Errors { get; set; } = null;

        public ResponseBase()
        {
        }
    }

    public class Message
    {
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        public string Detail { get; set; }
        public string Type { get; set; }

        public Message()
        {
        }
    }
}

/*
 * A sealed, message-only exception; catch blocks for InvalidOperationException also catch it.
 */
using System;

namespace Welvidex.AIAssistant.Core.Services;

public sealed class QuotaExceededException : InvalidOperationException
{
    public QuotaExceededException(string message) : base(message) { }
}

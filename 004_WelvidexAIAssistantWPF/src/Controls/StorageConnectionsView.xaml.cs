/*
 * Wraps a UserStorageConnection for display, exposing its source type, its status name, a colour
 * string per status and a line giving the time since connection. The constructor looks up four
 * phrases once through Translator and keeps them in fields. StatusText reuses those phrases on
 * every read and recomputes the elapsed time from the current UTC clock each time.
 */
using System;
using System.Windows.Controls;
using Welvidex.AIAssistant.Core.Models;
using Welvidex.AIAssistant.Core;
using Welvidex.AIAssistant.Translations;

namespace Welvidex.AIAssistant.WPF.Controls;

internal sealed class ConnectionViewModel
{
    /// <summary>
    /// Category passed with every phrase lookup: the eUpdaterCore id widened to long.
    /// </summary>
    private const long TranslatorCore = (long)TranslatorId.eUpdaterCore;

    private readonly UserStorageConnection _connection;

    /// <summary>
    /// Each phrase is filled by reference in the constructor; the empty initial value is what
    /// remains if the lookup writes nothing.
    /// </summary>
    private string _connectedText        = string.Empty;
    private string _daysText             = string.Empty;
    private string _hoursText            = string.Empty;
    private string _justConnectedText    = string.Empty;

    public ConnectionViewModel(UserStorageConnection connection)
    {
        _connection = connection;
        Translator.TranslateString(StringDecryptor.DecodeString("", 63526), StringDecryptor.DecodeString("", 58610), TranslatorCore, ref _connectedText);
        Translator.TranslateString(StringDecryptor.DecodeString("", 63577), StringDecryptor.DecodeString("", 62054), TranslatorCore, ref _daysText);
        Translator.TranslateString(StringDecryptor.DecodeString("", 61780), StringDecryptor.DecodeString("", 58196), TranslatorCore, ref _hoursText);
        Translator.TranslateString(StringDecryptor.DecodeString("", 60885), StringDecryptor.DecodeString("", 59490), TranslatorCore, ref _justConnectedText);
    }

    public string SourceType   => _connection.SourceType;
    public string DisplayName  => StringDecryptor.DecodeString("", 57521);
    public string Status       => _connection.Status.ToString();

    public string StatusText
    {
        get
        {
            // A default ConnectedAt counts as never connected and yields no text.
            if (_connection.ConnectedAt == default) return string.Empty;
            // Subtracting from UTC now treats ConnectedAt as a UTC time; a future value gives a
            // negative span and falls through to the just-connected phrase.
            TimeSpan elapsed = DateTime.UtcNow - _connection.ConnectedAt;
            // Whole days take priority over hours, and the cast truncates: a connection made 42
            // hours ago is 1.75 days and shows 1.
            if (elapsed.TotalDays >= 1) {
	            string prefix = _connectedText;
	            // The count sits between two decoded literals, and that piece goes between the
	            // connected phrase and the unit phrase.
	            var builder = new System.Runtime.CompilerServices.DefaultInterpolatedStringHandler(2, 1);
	            builder.AppendLiteral(StringDecryptor.DecodeString("borderline", 63597));
	            builder.AppendFormatted<int>((int)elapsed.TotalDays);
	            builder.AppendLiteral(StringDecryptor.DecodeString("revision", 63597));
	            return prefix + builder.ToStringAndClear() + _daysText;
            }
            // Reached only for spans under a day; 5.9 hours truncates to 5, and anything under an
            // hour gets the just-connected phrase.
            if (elapsed.TotalHours >= 1) {
	            string prefix = _connectedText;
	            var builder = new System.Runtime.CompilerServices.DefaultInterpolatedStringHandler(2, 1);
	            builder.AppendLiteral(StringDecryptor.DecodeString("borderline", 63597));
	            builder.AppendFormatted<int>((int)elapsed.TotalHours);
	            builder.AppendLiteral(StringDecryptor.DecodeString("revision", 63597));
	            return prefix + builder.ToStringAndClear() + _hoursText;
            }
            return _justConnectedText;
        }
    }

    /// <summary>
    /// Each known status maps to its own colour string; any other value takes the last arm.
    /// </summary>
    public string StatusColor => _connection.Status switch
    {
        ConnectionStatus.Active       => StringDecryptor.DecodeString("ut", 60005),
        ConnectionStatus.Error        => StringDecryptor.DecodeString("straiten", 58864),
        ConnectionStatus.Disconnected => StringDecryptor.DecodeString("drawl", 59076),
        _                             => StringDecryptor.DecodeString("borderline", 60489),
    };
}

namespace WelvidexAiAssistantManagerNet;

/// <summary>
/// The analytics manager's answer on a feature's token quota: its limit, what is used, and the HTTP-style
/// status of the call. Tokens are allowed while the call succeeded and some quota is left.
/// </summary>
public class ConsumptionResult
{
	private readonly int statusCode;

	public ConsumptionResult(double tokenLimit, double used, int statusCode)
	{
		TokenLimit = tokenLimit;
		Used = used;
		this.statusCode = statusCode;
	}

	public double TokenLimit { get; }

	public double Used { get; }

	public bool HasQuota => Used < TokenLimit;

	public bool IsAllowed => statusCode >= 200 && statusCode < 300 && HasQuota;
}

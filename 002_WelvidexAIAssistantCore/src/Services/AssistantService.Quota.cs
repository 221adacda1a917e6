using WelvidexAiAssistantManagerNet;

namespace Welvidex.AIAssistant.Core.Services;

public partial class AssistantService
{
   /// <summary>
   /// Words the message shown when the token quota is spent with the quota the licence reports.
   /// Waits for the licence at most <paramref name="timeoutMs"/> milliseconds, and keeps the
   /// default text when it gives no quota.
   /// </summary>
   private async Task ResolveQuotaLimitAsync(string quotaName, CancellationToken cancellationToken, int timeoutMs)
   {
      var inspection = Task.Run(InspectQuota, cancellationToken);
      if (await Task.WhenAny(inspection, Task.Delay(timeoutMs, cancellationToken)).ConfigureAwait(false) != inspection)
         return;
      if (await inspection.ConfigureAwait(false) is ConsumptionResult quota)
         _quotaLimitStr = $"Token quota exceeded: {quota.Used:N0} of {quota.TokenLimit:N0} tokens used ({quotaName}).";
   }
}

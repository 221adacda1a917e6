/*
 * Builds an assistant control from a configuration object.
 */
namespace Welvidex.AIAssistant.Contracts;

public interface IAIAssistantFactory
{
    IAIAssistantControl Create(IAIAssistantConfig config);
}

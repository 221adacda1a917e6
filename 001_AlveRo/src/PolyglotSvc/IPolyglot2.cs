namespace AlveRo.PolyglotSvc
{
    /// <summary>
    /// The translation service contract: one operation that takes a JSON request and returns a
    /// JSON response.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName = "PolyglotSvc.IPolyglot2")]
    public interface IPolyglot2 {

        [System.ServiceModel.OperationContractAttribute()]
        string Command(string json);

        [System.ServiceModel.OperationContractAttribute()]
        System.Threading.Tasks.Task<string> CommandAsync(string json);
    }
}

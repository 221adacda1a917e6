namespace AlveRo.PolyglotSvc
{
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class Polyglot2Client : System.ServiceModel.ClientBase<IPolyglot2>, IPolyglot2 {
        
        public Polyglot2Client() {
        }
        
        public Polyglot2Client(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public Polyglot2Client(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public Polyglot2Client(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public Polyglot2Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string Command(string json) {
            return base.Channel.Command(json);
        }
        
        public System.Threading.Tasks.Task<string> CommandAsync(string json) {
            return base.Channel.CommandAsync(json);
        }
    }
}

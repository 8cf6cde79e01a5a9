#pragma warning disable 1591

namespace TorreRio.FordCRMService {
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class FordCrmSoapClient : System.ServiceModel.ClientBase<TorreRio.FordCRMService.FordCrmSoap>, TorreRio.FordCRMService.FordCrmSoap {
        public FordCrmSoapClient() {
        }
        
        public FordCrmSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TorreRio.FordCRMService.getDatiDwsResponse TorreRio.FordCRMService.FordCrmSoap.getDatiDws(TorreRio.FordCRMService.getDatiDwsRequest request) {
            return base.Channel.getDatiDws(request);
        }
        
        public TorreRio.FordCRMService.EsitoDws[] getDatiDws(TorreRio.FordCRMService.LeadDws[] leadDws) {
            TorreRio.FordCRMService.getDatiDwsRequest inValue = new TorreRio.FordCRMService.getDatiDwsRequest();
            inValue.Body = new TorreRio.FordCRMService.getDatiDwsRequestBody();
            inValue.Body.leadDws = leadDws;
            TorreRio.FordCRMService.getDatiDwsResponse retVal = ((TorreRio.FordCRMService.FordCrmSoap)(this)).getDatiDws(inValue);
            return retVal.Body.getDatiDwsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<TorreRio.FordCRMService.getDatiDwsResponse> TorreRio.FordCRMService.FordCrmSoap.getDatiDwsAsync(TorreRio.FordCRMService.getDatiDwsRequest request) {
            return base.Channel.getDatiDwsAsync(request);
        }
        
        public System.Threading.Tasks.Task<TorreRio.FordCRMService.getDatiDwsResponse> getDatiDwsAsync(TorreRio.FordCRMService.LeadDws[] leadDws) {
            TorreRio.FordCRMService.getDatiDwsRequest inValue = new TorreRio.FordCRMService.getDatiDwsRequest();
            inValue.Body = new TorreRio.FordCRMService.getDatiDwsRequestBody();
            inValue.Body.leadDws = leadDws;
            return ((TorreRio.FordCRMService.FordCrmSoap)(this)).getDatiDwsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TorreRio.FordCRMService.getEsitoAutoXyResponse TorreRio.FordCRMService.FordCrmSoap.getEsitoAutoXy(TorreRio.FordCRMService.getEsitoAutoXyRequest request) {
            return base.Channel.getEsitoAutoXy(request);
        }
        
        public TorreRio.FordCRMService.EsitoLeadExt[] getEsitoAutoXy(TorreRio.FordCRMService.LeadExt[] leadExt) {
            TorreRio.FordCRMService.getEsitoAutoXyRequest inValue = new TorreRio.FordCRMService.getEsitoAutoXyRequest();
            inValue.Body = new TorreRio.FordCRMService.getEsitoAutoXyRequestBody();
            inValue.Body.leadExt = leadExt;
            TorreRio.FordCRMService.getEsitoAutoXyResponse retVal = ((TorreRio.FordCRMService.FordCrmSoap)(this)).getEsitoAutoXy(inValue);
            return retVal.Body.getEsitoAutoXyResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<TorreRio.FordCRMService.getEsitoAutoXyResponse> TorreRio.FordCRMService.FordCrmSoap.getEsitoAutoXyAsync(TorreRio.FordCRMService.getEsitoAutoXyRequest request) {
            return base.Channel.getEsitoAutoXyAsync(request);
        }
        
        public System.Threading.Tasks.Task<TorreRio.FordCRMService.getEsitoAutoXyResponse> getEsitoAutoXyAsync(TorreRio.FordCRMService.LeadExt[] leadExt) {
            TorreRio.FordCRMService.getEsitoAutoXyRequest inValue = new TorreRio.FordCRMService.getEsitoAutoXyRequest();
            inValue.Body = new TorreRio.FordCRMService.getEsitoAutoXyRequestBody();
            inValue.Body.leadExt = leadExt;
            return ((TorreRio.FordCRMService.FordCrmSoap)(this)).getEsitoAutoXyAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TorreRio.FordCRMService.getEsitoCarAffinityResponse TorreRio.FordCRMService.FordCrmSoap.getEsitoCarAffinity(TorreRio.FordCRMService.getEsitoCarAffinityRequest request) {
            return base.Channel.getEsitoCarAffinity(request);
        }
        
        public TorreRio.FordCRMService.EsitoLeadExt[] getEsitoCarAffinity(TorreRio.FordCRMService.LeadExt[] leadExt) {
            TorreRio.FordCRMService.getEsitoCarAffinityRequest inValue = new TorreRio.FordCRMService.getEsitoCarAffinityRequest();
            inValue.Body = new TorreRio.FordCRMService.getEsitoCarAffinityRequestBody();
            inValue.Body.leadExt = leadExt;
            TorreRio.FordCRMService.getEsitoCarAffinityResponse retVal = ((TorreRio.FordCRMService.FordCrmSoap)(this)).getEsitoCarAffinity(inValue);
            return retVal.Body.getEsitoCarAffinityResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<TorreRio.FordCRMService.getEsitoCarAffinityResponse> TorreRio.FordCRMService.FordCrmSoap.getEsitoCarAffinityAsync(TorreRio.FordCRMService.getEsitoCarAffinityRequest request) {
            return base.Channel.getEsitoCarAffinityAsync(request);
        }
        
        public System.Threading.Tasks.Task<TorreRio.FordCRMService.getEsitoCarAffinityResponse> getEsitoCarAffinityAsync(TorreRio.FordCRMService.LeadExt[] leadExt) {
            TorreRio.FordCRMService.getEsitoCarAffinityRequest inValue = new TorreRio.FordCRMService.getEsitoCarAffinityRequest();
            inValue.Body = new TorreRio.FordCRMService.getEsitoCarAffinityRequestBody();
            inValue.Body.leadExt = leadExt;
            return ((TorreRio.FordCRMService.FordCrmSoap)(this)).getEsitoCarAffinityAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TorreRio.FordCRMService.getEsitoDriveKResponse TorreRio.FordCRMService.FordCrmSoap.getEsitoDriveK(TorreRio.FordCRMService.getEsitoDriveKRequest request) {
            return base.Channel.getEsitoDriveK(request);
        }
        
        public TorreRio.FordCRMService.EsitoLeadExt[] getEsitoDriveK(TorreRio.FordCRMService.LeadExt[] leadExt) {
            TorreRio.FordCRMService.getEsitoDriveKRequest inValue = new TorreRio.FordCRMService.getEsitoDriveKRequest();
            inValue.Body = new TorreRio.FordCRMService.getEsitoDriveKRequestBody();
            inValue.Body.leadExt = leadExt;
            TorreRio.FordCRMService.getEsitoDriveKResponse retVal = ((TorreRio.FordCRMService.FordCrmSoap)(this)).getEsitoDriveK(inValue);
            return retVal.Body.getEsitoDriveKResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<TorreRio.FordCRMService.getEsitoDriveKResponse> TorreRio.FordCRMService.FordCrmSoap.getEsitoDriveKAsync(TorreRio.FordCRMService.getEsitoDriveKRequest request) {
            return base.Channel.getEsitoDriveKAsync(request);
        }
        
        public System.Threading.Tasks.Task<TorreRio.FordCRMService.getEsitoDriveKResponse> getEsitoDriveKAsync(TorreRio.FordCRMService.LeadExt[] leadExt) {
            TorreRio.FordCRMService.getEsitoDriveKRequest inValue = new TorreRio.FordCRMService.getEsitoDriveKRequest();
            inValue.Body = new TorreRio.FordCRMService.getEsitoDriveKRequestBody();
            inValue.Body.leadExt = leadExt;
            return ((TorreRio.FordCRMService.FordCrmSoap)(this)).getEsitoDriveKAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TorreRio.FordCRMService.getDatiConfigurazioniResponse TorreRio.FordCRMService.FordCrmSoap.getDatiConfigurazioni(TorreRio.FordCRMService.getDatiConfigurazioniRequest request) {
            return base.Channel.getDatiConfigurazioni(request);
        }
        
        public TorreRio.FordCRMService.Configurazioni[] getDatiConfigurazioni(string data_inizio, string data_fine) {
            TorreRio.FordCRMService.getDatiConfigurazioniRequest inValue = new TorreRio.FordCRMService.getDatiConfigurazioniRequest();
            inValue.Body = new TorreRio.FordCRMService.getDatiConfigurazioniRequestBody();
            inValue.Body.data_inizio = data_inizio;
            inValue.Body.data_fine = data_fine;
            TorreRio.FordCRMService.getDatiConfigurazioniResponse retVal = ((TorreRio.FordCRMService.FordCrmSoap)(this)).getDatiConfigurazioni(inValue);
            return retVal.Body.getDatiConfigurazioniResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<TorreRio.FordCRMService.getDatiConfigurazioniResponse> TorreRio.FordCRMService.FordCrmSoap.getDatiConfigurazioniAsync(TorreRio.FordCRMService.getDatiConfigurazioniRequest request) {
            return base.Channel.getDatiConfigurazioniAsync(request);
        }
        
        public System.Threading.Tasks.Task<TorreRio.FordCRMService.getDatiConfigurazioniResponse> getDatiConfigurazioniAsync(string data_inizio, string data_fine) {
            TorreRio.FordCRMService.getDatiConfigurazioniRequest inValue = new TorreRio.FordCRMService.getDatiConfigurazioniRequest();
            inValue.Body = new TorreRio.FordCRMService.getDatiConfigurazioniRequestBody();
            inValue.Body.data_inizio = data_inizio;
            inValue.Body.data_fine = data_fine;
            return ((TorreRio.FordCRMService.FordCrmSoap)(this)).getDatiConfigurazioniAsync(inValue);
        }
    }
}
#pragma warning restore 1591

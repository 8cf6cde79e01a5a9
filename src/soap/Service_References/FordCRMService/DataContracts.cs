#pragma warning disable 1591

// The data and message contracts of the FordCRM service (the types that FordCrmSoap and FordCrmSoapClient name).
namespace TorreRio.FordCRMService {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LeadDws", Namespace="http://tempuri.org/")]
    public partial class LeadDws : object {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string id { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string dealer { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string lead_date { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string campagna { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string subject { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string lead_url { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string subchannel { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string modello_interesse { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=8)]
        public string nome { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=9)]
        public string cognome { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=10)]
        public string email { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=11)]
        public string telefono { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=12)]
        public string note { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=13)]
        public string usato_anno { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=14)]
        public string usato_brand { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=15)]
        public string usato_modello { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=16)]
        public string usato_vin { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=17)]
        public string cap { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=18)]
        public string comune { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=19)]
        public string provincia { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=20)]
        public string preferenza_contatto { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=21)]
        public string preferenza_data { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=22)]
        public string preferenza_orario { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=23)]
        public string privacy_servizio { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=24)]
        public string privacy_mail { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=25)]
        public string privacy_telefono { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=26)]
        public string privacy_marketing { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=27)]
        public string privacy_postale { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=28)]
        public string privacy_sms { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=29)]
        public string veicolo_posseduto_anno { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=30)]
        public string veicolo_posseduto_brand { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=31)]
        public string veicolo_posseduto_km { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=32)]
        public string veicolo_posseduto_modello { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=33)]
        public TorreRio.FordCRMService.SubCampaignInfo SubCampaign { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SubCampaignInfo", Namespace="http://tempuri.org/")]
    public partial class SubCampaignInfo : object {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string id { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public TorreRio.FordCRMService.ChiaveValore[] CoppieChiaveValore { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ChiaveValore", Namespace="http://tempuri.org/")]
    public partial class ChiaveValore : object {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string key { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string value { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EsitoDws", Namespace="http://tempuri.org/")]
    public partial class EsitoDws : object {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string id { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Esito { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Errore { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LeadExt", Namespace="http://tempuri.org/")]
    public partial class LeadExt : object {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EsitoLeadExt", Namespace="http://tempuri.org/")]
    public partial class EsitoLeadExt : object {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Configurazioni", Namespace="http://tempuri.org/")]
    public partial class Configurazioni : object {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getDatiDwsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getDatiDws", Namespace="http://tempuri.org/", Order=0)]
        public TorreRio.FordCRMService.getDatiDwsRequestBody Body;
        
        public getDatiDwsRequest() {
        }
        
        public getDatiDwsRequest(TorreRio.FordCRMService.getDatiDwsRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getDatiDwsRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public TorreRio.FordCRMService.LeadDws[] leadDws;
        
        public getDatiDwsRequestBody() {
        }
        
        public getDatiDwsRequestBody(TorreRio.FordCRMService.LeadDws[] leadDws) {
            this.leadDws = leadDws;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getDatiDwsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getDatiDwsResponse", Namespace="http://tempuri.org/", Order=0)]
        public TorreRio.FordCRMService.getDatiDwsResponseBody Body;
        
        public getDatiDwsResponse() {
        }
        
        public getDatiDwsResponse(TorreRio.FordCRMService.getDatiDwsResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getDatiDwsResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public TorreRio.FordCRMService.EsitoDws[] getDatiDwsResult;
        
        public getDatiDwsResponseBody() {
        }
        
        public getDatiDwsResponseBody(TorreRio.FordCRMService.EsitoDws[] getDatiDwsResult) {
            this.getDatiDwsResult = getDatiDwsResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getEsitoAutoXyRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getEsitoAutoXy", Namespace="http://tempuri.org/", Order=0)]
        public TorreRio.FordCRMService.getEsitoAutoXyRequestBody Body;
        
        public getEsitoAutoXyRequest() {
        }
        
        public getEsitoAutoXyRequest(TorreRio.FordCRMService.getEsitoAutoXyRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getEsitoAutoXyRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public TorreRio.FordCRMService.LeadExt[] leadExt;
        
        public getEsitoAutoXyRequestBody() {
        }
        
        public getEsitoAutoXyRequestBody(TorreRio.FordCRMService.LeadExt[] leadExt) {
            this.leadExt = leadExt;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getEsitoAutoXyResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getEsitoAutoXyResponse", Namespace="http://tempuri.org/", Order=0)]
        public TorreRio.FordCRMService.getEsitoAutoXyResponseBody Body;
        
        public getEsitoAutoXyResponse() {
        }
        
        public getEsitoAutoXyResponse(TorreRio.FordCRMService.getEsitoAutoXyResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getEsitoAutoXyResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public TorreRio.FordCRMService.EsitoLeadExt[] getEsitoAutoXyResult;
        
        public getEsitoAutoXyResponseBody() {
        }
        
        public getEsitoAutoXyResponseBody(TorreRio.FordCRMService.EsitoLeadExt[] getEsitoAutoXyResult) {
            this.getEsitoAutoXyResult = getEsitoAutoXyResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getEsitoCarAffinityRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getEsitoCarAffinity", Namespace="http://tempuri.org/", Order=0)]
        public TorreRio.FordCRMService.getEsitoCarAffinityRequestBody Body;
        
        public getEsitoCarAffinityRequest() {
        }
        
        public getEsitoCarAffinityRequest(TorreRio.FordCRMService.getEsitoCarAffinityRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getEsitoCarAffinityRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public TorreRio.FordCRMService.LeadExt[] leadExt;
        
        public getEsitoCarAffinityRequestBody() {
        }
        
        public getEsitoCarAffinityRequestBody(TorreRio.FordCRMService.LeadExt[] leadExt) {
            this.leadExt = leadExt;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getEsitoCarAffinityResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getEsitoCarAffinityResponse", Namespace="http://tempuri.org/", Order=0)]
        public TorreRio.FordCRMService.getEsitoCarAffinityResponseBody Body;
        
        public getEsitoCarAffinityResponse() {
        }
        
        public getEsitoCarAffinityResponse(TorreRio.FordCRMService.getEsitoCarAffinityResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getEsitoCarAffinityResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public TorreRio.FordCRMService.EsitoLeadExt[] getEsitoCarAffinityResult;
        
        public getEsitoCarAffinityResponseBody() {
        }
        
        public getEsitoCarAffinityResponseBody(TorreRio.FordCRMService.EsitoLeadExt[] getEsitoCarAffinityResult) {
            this.getEsitoCarAffinityResult = getEsitoCarAffinityResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getEsitoDriveKRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getEsitoDriveK", Namespace="http://tempuri.org/", Order=0)]
        public TorreRio.FordCRMService.getEsitoDriveKRequestBody Body;
        
        public getEsitoDriveKRequest() {
        }
        
        public getEsitoDriveKRequest(TorreRio.FordCRMService.getEsitoDriveKRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getEsitoDriveKRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public TorreRio.FordCRMService.LeadExt[] leadExt;
        
        public getEsitoDriveKRequestBody() {
        }
        
        public getEsitoDriveKRequestBody(TorreRio.FordCRMService.LeadExt[] leadExt) {
            this.leadExt = leadExt;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getEsitoDriveKResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getEsitoDriveKResponse", Namespace="http://tempuri.org/", Order=0)]
        public TorreRio.FordCRMService.getEsitoDriveKResponseBody Body;
        
        public getEsitoDriveKResponse() {
        }
        
        public getEsitoDriveKResponse(TorreRio.FordCRMService.getEsitoDriveKResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getEsitoDriveKResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public TorreRio.FordCRMService.EsitoLeadExt[] getEsitoDriveKResult;
        
        public getEsitoDriveKResponseBody() {
        }
        
        public getEsitoDriveKResponseBody(TorreRio.FordCRMService.EsitoLeadExt[] getEsitoDriveKResult) {
            this.getEsitoDriveKResult = getEsitoDriveKResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getDatiConfigurazioniRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getDatiConfigurazioni", Namespace="http://tempuri.org/", Order=0)]
        public TorreRio.FordCRMService.getDatiConfigurazioniRequestBody Body;
        
        public getDatiConfigurazioniRequest() {
        }
        
        public getDatiConfigurazioniRequest(TorreRio.FordCRMService.getDatiConfigurazioniRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getDatiConfigurazioniRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string data_inizio;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string data_fine;
        
        public getDatiConfigurazioniRequestBody() {
        }
        
        public getDatiConfigurazioniRequestBody(string data_inizio, string data_fine) {
            this.data_inizio = data_inizio;
            this.data_fine = data_fine;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class getDatiConfigurazioniResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="getDatiConfigurazioniResponse", Namespace="http://tempuri.org/", Order=0)]
        public TorreRio.FordCRMService.getDatiConfigurazioniResponseBody Body;
        
        public getDatiConfigurazioniResponse() {
        }
        
        public getDatiConfigurazioniResponse(TorreRio.FordCRMService.getDatiConfigurazioniResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public partial class getDatiConfigurazioniResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public TorreRio.FordCRMService.Configurazioni[] getDatiConfigurazioniResult;
        
        public getDatiConfigurazioniResponseBody() {
        }
        
        public getDatiConfigurazioniResponseBody(TorreRio.FordCRMService.Configurazioni[] getDatiConfigurazioniResult) {
            this.getDatiConfigurazioniResult = getDatiConfigurazioniResult;
        }
    }
}
#pragma warning restore 1591

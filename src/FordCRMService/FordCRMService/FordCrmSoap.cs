using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;
using System.Threading.Tasks;

namespace TorreRio.FordCRMService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="FordCRMService.FordCrmSoap")]
    public interface FordCrmSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getDatiDws", ReplyAction="*")]
        getDatiDwsResponse getDatiDws(getDatiDwsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getDatiDws", ReplyAction="*")]
        System.Threading.Tasks.Task<getDatiDwsResponse> getDatiDwsAsync(getDatiDwsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getEsitoAutoXy", ReplyAction="*")]
        getEsitoAutoXyResponse getEsitoAutoXy(getEsitoAutoXyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getEsitoAutoXy", ReplyAction="*")]
        System.Threading.Tasks.Task<getEsitoAutoXyResponse> getEsitoAutoXyAsync(getEsitoAutoXyRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getEsitoCarAffinity", ReplyAction="*")]
        getEsitoCarAffinityResponse getEsitoCarAffinity(getEsitoCarAffinityRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getEsitoCarAffinity", ReplyAction="*")]
        System.Threading.Tasks.Task<getEsitoCarAffinityResponse> getEsitoCarAffinityAsync(getEsitoCarAffinityRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getEsitoDriveK", ReplyAction="*")]
        getEsitoDriveKResponse getEsitoDriveK(getEsitoDriveKRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getEsitoDriveK", ReplyAction="*")]
        System.Threading.Tasks.Task<getEsitoDriveKResponse> getEsitoDriveKAsync(getEsitoDriveKRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getDatiConfigurazioni", ReplyAction="*")]
        getDatiConfigurazioniResponse getDatiConfigurazioni(getDatiConfigurazioniRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getDatiConfigurazioni", ReplyAction="*")]
        System.Threading.Tasks.Task<getDatiConfigurazioniResponse> getDatiConfigurazioniAsync(getDatiConfigurazioniRequest request);
    }
}

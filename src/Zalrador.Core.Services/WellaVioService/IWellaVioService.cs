/*
 * Declares two WellaVio calls: financing info for a WellaVioRequest, and the available instalment
 * options for a WellaVioRateRequest.
 */
using Zalrador.Core.Data.WellaVioModels;
using Zalrador.Core.Services.Financial;
using Zalrador.Core.Services.Vehicles;

namespace Zalrador.Core.Services.WellaVioService
{
    public interface IWellaVioService
    {

        WellaVioResponse GetInfoFinanziamento(WellaVioRequest request);

        WellaVioRateResponse GetRateDisponibili(WellaVioRateRequest request);
    }
}

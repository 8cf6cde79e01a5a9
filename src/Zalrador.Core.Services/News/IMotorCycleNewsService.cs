/*
 * Declares news reads returning a NewsDto or a single Evento by id, each in a general and a dealer
 * variant, plus a name check for each.
 */
using dratatro.umbraco.ModelsStandard.News;

namespace Zalrador.Core.Services.News
{
    public interface IMotorCycleNewsService
    {
        Evento GetANews(int id);
        Evento GetANewsDealer(int id);
        NewsDto GetNews();
        NewsDto GetNewsDealer();

        bool IsNewsNameDealerValid(string newsName);

        bool IsNewsNameValid(string newsName);
    }
}

/*
 * Declares newsDto reads, as lists or by id, in general and dealer variants. It also declares name
 * checks, with a separate one for names that are valid but need a redirect.
 */
using lanbevan.umbraco.ModelsStandard;
using System.Collections.Generic;

namespace Zalrador.Core.Services.News
{
    public interface INewsService
    {
        IList<newsDto> GetNews();
        IList<newsDto> GetNewsDealer();
        newsDto GetANews(int id);
        newsDto GetANewsDealer(int id);

        bool IsNewsNameValid(string newsName);
        bool IsNewsNameDealerValid(string newsName);
        bool IsNewsNameValidButMustRedirect(string newsName);
    }
}

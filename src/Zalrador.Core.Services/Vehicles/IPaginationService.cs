/*
 * Declares building a window of page links from a stock count, either through an MVC UrlHelper and
 * route name or from a plain path. It also declares slicing one page out of a list.
 */
using System.Collections.Generic;

namespace Zalrador.Core.Services.Vehicles
{
    public interface IPaginationService
    {

        /// <summary>
        /// Defaults to page 1, with 6 items per page and a window of 10 links.
        /// </summary>
        PagerDTO GenerateWindowedPaginationLinks(Microsoft.AspNetCore.Mvc.Routing.UrlHelper urlBuilder, string routeName, System.Collections.Specialized.NameValueCollection addedRouteValues, int stockCount, int pageIndexRequested = 1, int _PageSize = 6, int _PaginationSize = 10);

        PagerDTO GenerateWindowedPaginationLinks(string path, System.Collections.Specialized.NameValueCollection addedRouteValues, int stockCount, int pageIndexRequested = 1, int _PageSize = 6, int _PaginationSize = 10);

        IList<T> GetPaginationBlock<T>(IList<T> list, int? page);
    }
}

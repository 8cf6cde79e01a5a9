/*
 * Builds the page-link model for a paged vehicle listing and slices a list down to one page. Both
 * GenerateWindowedPaginationLinks overloads work out the page count from an item count and choose
 * a window of at most PaginationSize page numbers around the requested page. Each returns a
 * PagerDTO holding first, previous, windowed, next and last items plus prev/next URLs. One
 * overload builds URLs through a named route and UrlHelper, using filter route values from
 * ExtractedNameValueCollectionToRouteValueDictionary. The other rewrites the query string of a
 * given path. The generate methods store PageSize, TotalPages and the URLs on the instance, and
 * GetPaginationBlock reads PageSize from there, so it only returns items after a generate call on
 * the same instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Dynamic;
using System.Linq;
using System.Web;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Routing;

namespace Zalrador.Core.Services.Vehicles
{
    /// <summary>
    /// Per-call results live in public properties, and each generate call overwrites them, so any
    /// value read back reflects only the latest call on this instance.
    /// </summary>
    public class PaginationService : IPaginationService
    {
        /// <summary>
        /// Item count passed as stockCount to the latest generate call.
        /// </summary>
        public int TotalElementsCount { get; set; }
        /// <summary>
        /// Items per page, set by the generate methods and read by GetPaginationBlock, which
        /// returns an empty list while this is still 0.
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// Maximum number of numbered page links in the window.
        /// </summary>
        public int PaginationSize { get; set; }
        /// <summary>
        /// Page count, rounded up. It is not reset by a call with zero items, so such a call keeps
        /// the previous value (0 on a new instance).
        /// </summary>
        public int TotalPages { get; set; }

        /// <summary>
        /// URL of the page before the requested one, or of page 1 when page 1 is requested; like
        /// nextUrl it keeps its old value after a call with zero items.
        /// </summary>
        public string prevUrl { get; set; }
        public string nextUrl { get; set; }



        /// <summary>
        /// Route-based variant: every link comes from UrlHelper.RouteUrl with the filter route
        /// values plus a page value, and is then lower-cased. addedRouteValues are first reduced to
        /// the known filter keys, so other query parameters never reach the links. With a
        /// stockCount of 0 or less the returned DTO has no items.
        /// </summary>
        public PagerDTO GenerateWindowedPaginationLinks(UrlHelper urlBuilder, string routeName, NameValueCollection addedRouteValues,
            int stockCount, int pageIndexRequested = 1, int _PageSize = 6, int _PaginationSize = 10)
        {
            // These assignments come before the empty check, so GetPaginationBlock sees this
            // PageSize even when there are no items.
            this.PageSize = _PageSize;
            this.PaginationSize = _PaginationSize;
            TotalElementsCount = stockCount;

            List<PagerItemDTO> allItems = new List<PagerItemDTO>();

            if (TotalElementsCount > 0)
            {
                // Integer division and then a round-up: 25 items at 6 per page gives 4, and since
                // 4*6=24 is less than 25 the next line makes it 5. A PageSize of 0 throws
                // DivideByZeroException here.
                TotalPages = TotalElementsCount / PageSize;
                // there are more items than pages, add 1 more page for the overflow
                TotalPages = (TotalPages * PageSize) < TotalElementsCount ? (TotalPages + 1) : TotalPages;

                //Set up routes. 
                var queryString = ExtractedNameValueCollectionToRouteValueDictionary(addedRouteValues);

                // layout paginator pages in a pagesize window
                IEnumerable<int> range = Enumerable.Range(1, TotalPages);
                // The window starts half a window before the requested page, clamped at 0, as a
                // zero-based offset into 1..TotalPages. With PaginationSize 10, page 8 gives idx
                // 7-5=2 and a window of 3..12, while page 3 clamps to 0 and gives 1..10. Near the
                // end the loop below shifts the window left until it is full: page 19 of 20 starts
                // at idx 13 (14..20, seven pages), and idx walks back to 10, giving 11..20. With
                // fewer pages than PaginationSize the loop stops at idx 0 with a short window.
                int idx = (pageIndexRequested - 1) - (PaginationSize / 2) > 0 ? (pageIndexRequested - 1) - (PaginationSize / 2) : 0;

                // take the subwindow of pagesize elements starting at prospective idx, 
                IEnumerable<int> current = range.Skip(idx).Take(PaginationSize);

                // if there aren't pagesize no. of items, move back idx by 1
                while (current.Count() < PaginationSize && idx > 0)
                {
                    // shift the window left
                    current = range.Skip(--idx).Take(PaginationSize);
                }

                // prev url for SEO
                string currentRoute = string.IsNullOrEmpty(routeName) ? urlBuilder.ActionContext.RouteData.DataTokens["RouteName"] != null ? urlBuilder.ActionContext.RouteData.DataTokens["RouteName"].ToString() : "Default" : routeName;
                // currentRoute is the given routeName, else the route name from the current
                // route's data tokens, else "Default". queryString is one shared dictionary whose
                // page entry is overwritten before each RouteUrl call, so each URL uses only the
                // page set just before it, while the filter entries stay the same for all links.
                queryString["page"] = pageIndexRequested == 1 ? 1 : pageIndexRequested - 1;
                // The whole URL is lower-cased, including filter values copied from the request.
                prevUrl = urlBuilder.RouteUrl(currentRoute, queryString).ToLower();

                // Next URL stays on the requested page when that is the last page; a requested
                // page beyond TotalPages still yields requested+1.
                queryString["page"] = pageIndexRequested == TotalPages ? pageIndexRequested : pageIndexRequested + 1;
                nextUrl = urlBuilder.RouteUrl(currentRoute, queryString).ToLower();

                // add the first page link - no matter what, leave it in for full paginator
                queryString["page"] = 1;
                // The first-page item is always added, enabled and visible, whatever the window.
                PagerItemDTO firstPageIem = new PagerItemDTO();
                firstPageIem.ItemIndex = 1;
                firstPageIem.IsFirstItem = true;
                firstPageIem.IsEnabled = true;
                firstPageIem.IsVisible = true;
                firstPageIem.LinkedUrl = urlBuilder.RouteUrl(currentRoute, queryString).ToLower();
                allItems.Add(firstPageIem);

                // add 'previous' link leading back to earlier pages
                queryString["page"] = pageIndexRequested == 1 ? 1 : current.First() - 1;
                // The previous item targets the page just before the window, not the requested
                // page minus one: window 3..12 gives page 2. When the window starts at 1 and a
                // page other than 1 is requested, this gives 0, which the next lines make disabled
                // and hidden.
                PagerItemDTO previousPageItemLeadingThePagination = new PagerItemDTO();
                previousPageItemLeadingThePagination.ItemIndex = Convert.ToInt32(queryString["page"]);
                previousPageItemLeadingThePagination.IsPreviousItem = true;
                // Enabled only past page 1, since page 1 already has its own item.
                previousPageItemLeadingThePagination.IsEnabled = previousPageItemLeadingThePagination.ItemIndex > 1;
                // Shown only when the window does not already contain page 1.
                previousPageItemLeadingThePagination.IsVisible = !current.Contains(1);

                // leave it in for full paginator
                previousPageItemLeadingThePagination.LinkedUrl = urlBuilder.RouteUrl(currentRoute, queryString).ToLower();
                allItems.Add(previousPageItemLeadingThePagination);


                // add requested pager items 
                foreach (int pageIndex in current)
                {
                    // Each window page gets its URL from the shared dictionary after this update.
                    queryString["page"] = pageIndex;
                    // IsWindowedItem is the same for every item in the window: true only when the
                    // window leaves out both page 1 and the last page, e.g. 3..12 of 20.
                    // IsCurrentItemWindowed in the DTO is derived from it.
                    allItems.Add(
                        new PagerItemDTO()
                        {
                            ItemIndex = pageIndex,
                            IsEnabled = true,
                            IsVisible = true,
                            IsCurrentItem = (pageIndex == pageIndexRequested),
                            IsWindowedItem = current.First() > 1 && current.Last() < this.TotalPages,
                            LinkedUrl = urlBuilder.RouteUrl(currentRoute, queryString).ToLower()
                        }
                    );
                }


                // add next link leading ahead to later pages 
                queryString["page"] = pageIndexRequested == TotalPages ? TotalPages : current.Last() + 1;
                PagerItemDTO nextPageItemLeadingThePagination = new PagerItemDTO();
                // The next item mirrors the previous one: it targets the page after the window
                // (window 3..12 gives 13), or TotalPages when the last page is requested.
                nextPageItemLeadingThePagination.ItemIndex = Convert.ToInt32(queryString["page"]);
                nextPageItemLeadingThePagination.IsNextItem = true;
                // Enabled only below TotalPages, because the last page has its own item.
                nextPageItemLeadingThePagination.IsEnabled = nextPageItemLeadingThePagination.ItemIndex < TotalPages;
                // Hidden when the window already reaches the last page.
                nextPageItemLeadingThePagination.IsVisible = !current.Contains(TotalPages);

                // leave it in for full paginator
                nextPageItemLeadingThePagination.LinkedUrl = urlBuilder.RouteUrl(currentRoute, queryString).ToLower();
                allItems.Add(nextPageItemLeadingThePagination);


                // add last page link - no matter what, leave it in for full paginator
                queryString["page"] = TotalPages;
                // The last-page item is always added; with a single page it links to the same page
                // as the first item.
                PagerItemDTO lastPageItem = new PagerItemDTO();
                lastPageItem.ItemIndex = TotalPages;
                lastPageItem.IsLastItem = true;
                lastPageItem.IsEnabled = true;
                lastPageItem.IsVisible = true;
                lastPageItem.LinkedUrl = urlBuilder.RouteUrl(currentRoute, queryString).ToLower();
                allItems.Add(lastPageItem);
            }

            // Built outside the count check, so with no items the DTO has an empty item list but
            // carries TotalPages, prevPage and nextPage from the instance's earlier state.
            PagerDTO dto = new PagerDTO()
            {
                CurrentItemIndex = pageIndexRequested,
                PagerItems = allItems,
                TotalPages = TotalPages,
                prevPage = prevUrl,
                nextPage = nextUrl,
                IsCurrentItemWindowed = allItems.Any(item => item.IsWindowedItem) ? true : false
            };
            return dto;
        }





        /// <summary>
        /// Path-based variant: URLs are built by replacing the query of the given path, so every
        /// key in addedRouteValues is carried over, not only known filters, and nothing is
        /// lower-cased. Page count, window and item rules match the route-based overload.
        /// </summary>
        public PagerDTO GenerateWindowedPaginationLinks(string path, NameValueCollection addedRouteValues,
            int stockCount, int pageIndexRequested = 1, int _PageSize = 6, int _PaginationSize = 10)
        {
            this.PageSize = _PageSize;
            this.PaginationSize = _PaginationSize;
            TotalElementsCount = stockCount;

            List<PagerItemDTO> allItems = new List<PagerItemDTO>();

            if (TotalElementsCount > 0)
            {
                TotalPages = TotalElementsCount / PageSize;
                // there are more items than pages, add 1 more page for the overflow
                TotalPages = (TotalPages * PageSize) < TotalElementsCount ? (TotalPages + 1) : TotalPages;

                //Set up routes. 
                UriBuilder uriBuilder = new UriBuilder(path);
                // ParseQueryString on an empty string yields a collection whose ToString emits a
                // URL-encoded query string, which is the form uriBuilder.Query needs.
                NameValueCollection queryString = System.Web.HttpUtility.ParseQueryString(string.Empty);
                // Copies every key from the request, including any existing page value; the
                // indexer assignments below replace page with a single value.
                queryString.Add(addedRouteValues);

                // layout paginator pages in a pagesize window
                IEnumerable<int> range = Enumerable.Range(1, TotalPages);
                // Same window start and left shift as in the route-based overload.
                int idx = (pageIndexRequested - 1) - (PaginationSize / 2) > 0 ? (pageIndexRequested - 1) - (PaginationSize / 2) : 0;

                // take the subwindow of pagesize elements starting at prospective idx, 
                IEnumerable<int> current = range.Skip(idx).Take(PaginationSize);

                // if there aren't pagesize no. of items, move back idx by 1
                while (current.Count() < PaginationSize && idx > 0)
                {
                    // shift the window left
                    current = range.Skip(--idx).Take(PaginationSize);
                }


                // prev url for SEO
                queryString["page"] = pageIndexRequested == 1 ? 1.ToString() : (pageIndexRequested - 1).ToString();
                // uriBuilder is reused, so Query has to be set again after every page change
                // before ToString is read, or the URL would carry the previous page.
                uriBuilder.Query = queryString.ToString();
                prevUrl = uriBuilder.ToString();

                queryString["page"] = pageIndexRequested == TotalPages ? pageIndexRequested.ToString() : (pageIndexRequested + 1).ToString();
                uriBuilder.Query = queryString.ToString();
                nextUrl = uriBuilder.ToString();

                queryString["page"] = 1.ToString();
                PagerItemDTO firstPageIem = new PagerItemDTO();
                firstPageIem.ItemIndex = 1;
                firstPageIem.IsFirstItem = true;
                firstPageIem.IsEnabled = true;
                firstPageIem.IsVisible = true;
                uriBuilder.Query = queryString.ToString();
                firstPageIem.LinkedUrl = uriBuilder.ToString();
                allItems.Add(firstPageIem);


                // add 'previous' link leading back to earlier pages
                queryString["page"] = pageIndexRequested == 1 ? 1.ToString() : (current.First() - 1).ToString();
                PagerItemDTO previousPageItemLeadingThePagination = new PagerItemDTO();
                // ItemIndex is parsed back from the string just stored, so it is either 1 or
                // current.First()-1.
                previousPageItemLeadingThePagination.ItemIndex = Convert.ToInt32(queryString["page"]);
                previousPageItemLeadingThePagination.IsPreviousItem = true;
                previousPageItemLeadingThePagination.IsEnabled = previousPageItemLeadingThePagination.ItemIndex > 1;
                previousPageItemLeadingThePagination.IsVisible = !current.Contains(1);

                // leave it in for full paginator
                uriBuilder.Query = queryString.ToString();
                previousPageItemLeadingThePagination.LinkedUrl = uriBuilder.ToString();
                allItems.Add(previousPageItemLeadingThePagination);


                // add requested pager items 
                foreach (int pageIndex in current)
                {
                    queryString["page"] = pageIndex.ToString();
                    PagerItemDTO itemDto = new PagerItemDTO()
                    {
                        ItemIndex = pageIndex,
                        IsEnabled = true,
                        IsVisible = true,
                        IsCurrentItem = (pageIndex == pageIndexRequested),
                        IsWindowedItem = current.First() > 1 && current.Last() < this.TotalPages
                    };
                    // Query is rewritten for each item so each LinkedUrl carries its own page
                    // number.
                    uriBuilder.Query = queryString.ToString();
                    itemDto.LinkedUrl = uriBuilder.ToString();
                    allItems.Add(itemDto);
                }


                // add next link leading ahead to later pages 
                queryString["page"] = pageIndexRequested == TotalPages ? TotalPages.ToString() : (current.Last() + 1).ToString();
                PagerItemDTO nextPageItemLeadingThePagination = new PagerItemDTO();
                // Parsed back the same way as the previous item.
                nextPageItemLeadingThePagination.ItemIndex = Convert.ToInt32(queryString["page"]);
                nextPageItemLeadingThePagination.IsNextItem = true;
                nextPageItemLeadingThePagination.IsEnabled = nextPageItemLeadingThePagination.ItemIndex < TotalPages;
                nextPageItemLeadingThePagination.IsVisible = !current.Contains(TotalPages);

                // leave it in for full paginator
                uriBuilder.Query = queryString.ToString();
                nextPageItemLeadingThePagination.LinkedUrl = uriBuilder.ToString();
                allItems.Add(nextPageItemLeadingThePagination);


                // add last page link - no matter what, leave it in for full paginator
                queryString["page"] = TotalPages.ToString();
                PagerItemDTO lastPageItem = new PagerItemDTO();
                lastPageItem.ItemIndex = TotalPages;
                lastPageItem.IsLastItem = true;
                lastPageItem.IsEnabled = true;
                lastPageItem.IsVisible = true;
                uriBuilder.Query = queryString.ToString();
                lastPageItem.LinkedUrl = uriBuilder.ToString();
                allItems.Add(lastPageItem);
            }

            // As in the other overload, a call with no items returns an empty list with the
            // instance's earlier TotalPages and URLs.
            PagerDTO dto = new PagerDTO()
            {
                CurrentItemIndex = pageIndexRequested,
                PagerItems = allItems,
                TotalPages = TotalPages,
                prevPage = prevUrl,
                nextPage = nextUrl,
                IsCurrentItemWindowed = allItems.Any(item => item.IsWindowedItem) ? true : false
            };
            return dto;
        }




        /// <summary>
        /// Returns the slice for a one-based page, using the PageSize left by the latest generate
        /// call: page 3 with PageSize 6 skips 12 and takes items 13..18. A null page gives the
        /// first slice. A page of 0 or below gives a negative skip, which Skip treats as 0.
        /// </summary>
        public IList<T> GetPaginationBlock<T>(IList<T> list, int? page)
        {
            return list.Skip(page.HasValue ? ((page.Value - 1) * PageSize) : 0).Take(PageSize).ToList();
        }



        /// <summary>
        /// Converts a typed filter set into route values, adding only filters that are set:
        /// non-blank strings, nullable numbers with a value, pageSize when non-zero and flags when
        /// true. Members are collected on an ExpandoObject and copied into the dictionary in the
        /// order they were added.
        /// </summary>
        public RouteValueDictionary ExtractedNameValueCollectionToRouteValueDictionary(FiltersDTO parameters)
        {
            RouteValueDictionary routeValueDictionary = new RouteValueDictionary();

            object expandoObj = new ExpandoObject(); // cast it to an expandable Object

            if (!string.IsNullOrWhiteSpace(parameters.brand))
                ((dynamic)expandoObj).brand = parameters.brand;

            // Only model is URL-encoded; the other strings go in as given.
            if (!string.IsNullOrWhiteSpace(parameters.model))
                ((dynamic)expandoObj).model = HttpUtility.UrlEncode(parameters.model);

            if (!string.IsNullOrWhiteSpace(parameters.bodystyle))
                ((dynamic)expandoObj).bodystyle = parameters.bodystyle;

            if (!string.IsNullOrWhiteSpace(parameters.fuel))
                ((dynamic)expandoObj).fuel = parameters.fuel;

            if (!string.IsNullOrWhiteSpace(parameters.transmission))
                ((dynamic)expandoObj).transmission = parameters.transmission;

            if (!string.IsNullOrWhiteSpace(parameters.location))
                ((dynamic)expandoObj).location = parameters.location;

            if (!string.IsNullOrWhiteSpace(parameters.orderby))
                ((dynamic)expandoObj).orderby = parameters.orderby;

            // vehicletype is the one key written even when no value is supplied, defaulting to
            // "auto".
            if (!string.IsNullOrWhiteSpace(parameters.vehicletype))
                ((dynamic)expandoObj).vehicletype = parameters.vehicletype;
            else
                ((dynamic)expandoObj).vehicletype = "auto";

            if (parameters.pageSize != 0)
                ((dynamic)expandoObj).pageSize = parameters.pageSize;

            if (parameters.maxkm.HasValue)
                ((dynamic)expandoObj).maxkm = parameters.maxkm;

            if (parameters.maxprice.HasValue)
                ((dynamic)expandoObj).maxprice = parameters.maxprice;

            if (parameters.minprice.HasValue)
                ((dynamic)expandoObj).minprice = parameters.minprice;

            if (parameters.minyear.HasValue)
                ((dynamic)expandoObj).minyear =parameters.minyear;

            // businesscar is compared with true, so it is added only when set to true.
            if (parameters.businesscar == true)
                ((dynamic)expandoObj).businesscar = true;

            if (parameters.vic)
                ((dynamic)expandoObj).vic = true;

            if (parameters.fordapproved)
                ((dynamic)expandoObj).fordapproved = true;

            if (parameters.commercial)
                ((dynamic)expandoObj).commercial = true;

            if (parameters.dwa)
                ((dynamic)expandoObj).dwa = true;

            if (parameters.km0)
                ((dynamic)expandoObj).km0 = true;

            if (parameters.psp)
                ((dynamic)expandoObj).psp = true;

            if (parameters.newvehicles)
                ((dynamic)expandoObj).newvehicles = true;

            if (parameters.usedvehicles)
                ((dynamic)expandoObj).usedvehicles = true;

            if (parameters.porscheapproved)
                ((dynamic)expandoObj).porscheapproved = true;

            if (parameters.page.HasValue) 
                ((dynamic)expandoObj).page = parameters.page;

            // Stored as the flag's own value, which is true whenever this line runs.
            if(parameters.onlywithphoto)
                ((dynamic)expandoObj).onlywithphoto = parameters.onlywithphoto;

            // An ExpandoObject exposes its members as IDictionary<string, object>, which lets them
            // be copied as pairs; each member name appears once, so Add meets no duplicate key.
            foreach (var item in (IDictionary<string, object>)expandoObj)
            {
                routeValueDictionary.Add(item.Key, item.Value);

            }
            return routeValueDictionary;
        }




        //Replaces NameValueCollection with RouteValueDictionary
        public RouteValueDictionary ExtractedNameValueCollectionToRouteValueDictionary(NameValueCollection parameters)
        {
            // Shared out variable for every double.TryParse below; a value is written only when
            // its own parse succeeds, so a result from an earlier parse is never stored.
            double val = 0; // used for double parsing
            // Reads a fixed set of keys from the request collection and drops all others. A
            // missing key returns null from the indexer, which IsNullOrWhiteSpace treats as blank,
            // so absent and blank filters are skipped alike.
            RouteValueDictionary routeValueDictionary = new RouteValueDictionary();

            object expandoObj = new ExpandoObject(); // cast it to an expandable Object

            if (!string.IsNullOrWhiteSpace(parameters["brand"]))
                ((dynamic)expandoObj).brand = parameters["brand"];

            if (!string.IsNullOrWhiteSpace(parameters["model"]))
                ((dynamic)expandoObj).model = parameters["model"];

            if (!string.IsNullOrWhiteSpace(parameters["bodystyle"]))
                ((dynamic)expandoObj).bodystyle = parameters["bodystyle"];

            if (!string.IsNullOrWhiteSpace(parameters["fuel"]))
                ((dynamic)expandoObj).fuel = parameters["fuel"];

            if (!string.IsNullOrWhiteSpace(parameters["transmission"]))
                ((dynamic)expandoObj).transmission = parameters["transmission"];

            if (!string.IsNullOrWhiteSpace(parameters["colourbase"]))
                ((dynamic)expandoObj).colourbase = parameters["colourbase"];

            if (!string.IsNullOrWhiteSpace(parameters["emissionclass"]))
                ((dynamic)expandoObj).emissionclass = parameters["emissionclass"];

            if (!string.IsNullOrWhiteSpace(parameters["bidsData"]))
                ((dynamic)expandoObj).bidsData = parameters["bidsData"];

            if (!string.IsNullOrWhiteSpace(parameters["rentData"]))
                ((dynamic)expandoObj).rentData = parameters["rentData"];

            if (!string.IsNullOrWhiteSpace(parameters["location"]))
                ((dynamic)expandoObj).location = parameters["location"];

            if (!string.IsNullOrWhiteSpace(parameters["orderby"]))
                ((dynamic)expandoObj).orderby = parameters["orderby"];

            // vehicletype defaults to "auto", as in the FiltersDTO overload.
            if (!string.IsNullOrWhiteSpace(parameters["vehicletype"]))
                ((dynamic)expandoObj).vehicletype = parameters["vehicletype"];
            else
                ((dynamic)expandoObj).vehicletype = "auto";

            if (!string.IsNullOrWhiteSpace(parameters["usageTypeCode"]))
                ((dynamic)expandoObj).usageTypeCode = parameters["usageTypeCode"];

            if (!string.IsNullOrWhiteSpace(parameters["usageType"]))
                ((dynamic)expandoObj).usageType = parameters["usageType"];

            // pageSize is passed through as text, unlike the numeric filters below.
            if (!string.IsNullOrWhiteSpace(parameters["pageSize"]))
                ((dynamic)expandoObj).pageSize = parameters["pageSize"];

            // Numeric filters are kept only when they parse as double under the current culture:
            // maxkm=abc is dropped, and maxkm=50000 becomes 50000.0.
            if (!string.IsNullOrWhiteSpace(parameters["maxkm"]) && double.TryParse(parameters["maxkm"], out val))
                ((dynamic)expandoObj).maxkm = val;

            if (!string.IsNullOrWhiteSpace(parameters["maxprice"]) && double.TryParse(parameters["maxprice"], out val))
                ((dynamic)expandoObj).maxprice = val;

            if (!string.IsNullOrWhiteSpace(parameters["minprice"]) && double.TryParse(parameters["minprice"], out val))
                ((dynamic)expandoObj).minprice = val;

            if (!string.IsNullOrWhiteSpace(parameters["minyear"]) && double.TryParse(parameters["minyear"], out val))
                ((dynamic)expandoObj).minyear = val;

            // Flags are added only for the text "true" in any letter case; "false", "1" or any
            // other text leaves the key out.
            if (!string.IsNullOrWhiteSpace(parameters["businesscar"]) && parameters["businesscar"].ToLower() == "true")
                ((dynamic)expandoObj).businesscar = true;

            if (!string.IsNullOrWhiteSpace(parameters["onlywithphoto"]) && parameters["onlywithphoto"].ToLower() == "true")
                ((dynamic)expandoObj).onlywithphoto = true;

            if (!string.IsNullOrWhiteSpace(parameters["vic"]) && parameters["vic"].ToLower() == "true")
                ((dynamic)expandoObj).vic = true;

            if (!string.IsNullOrWhiteSpace(parameters["fordapproved"]) && parameters["fordapproved"].ToLower() == "true")
                ((dynamic)expandoObj).fordapproved = true;

            if (!string.IsNullOrWhiteSpace(parameters["commercial"]) && parameters["commercial"].ToLower() == "true")
                ((dynamic)expandoObj).commercial = true;

            if (!string.IsNullOrWhiteSpace(parameters["dwa"]) && parameters["dwa"].ToLower() == "true")
                ((dynamic)expandoObj).dwa = true;

            if (!string.IsNullOrWhiteSpace(parameters["km0"]) && parameters["km0"].ToLower() == "true")
                ((dynamic)expandoObj).km0 = true;

            if (!string.IsNullOrWhiteSpace(parameters["psp"]) && parameters["psp"].ToLower() == "true")
                ((dynamic)expandoObj).psp = true;

            if (!string.IsNullOrWhiteSpace(parameters["newvehicles"]) && parameters["newvehicles"].ToLower() == "true")
                ((dynamic)expandoObj).newvehicles = true;

            if (!string.IsNullOrWhiteSpace(parameters["usedvehicles"]) && parameters["usedvehicles"].ToLower() == "true")
                ((dynamic)expandoObj).usedvehicles = true;

            if (!string.IsNullOrWhiteSpace(parameters["porscheapproved"]) && parameters["porscheapproved"].ToLower() == "true")
                ((dynamic)expandoObj).porscheapproved = true;

            if (!string.IsNullOrWhiteSpace(parameters["youngdriversfits"]) && parameters["youngdriversfits"].ToLower() == "true")
                ((dynamic)expandoObj).youngdriversfits = true;

            if (!string.IsNullOrWhiteSpace(parameters["ContoVendita"]) && parameters["ContoVendita"].ToLower() == "true")
                ((dynamic)expandoObj).ContoVendita = true;

            // page is stored as a double; the route-based generate method overwrites this entry
            // with an integer before building each URL.
            if (!string.IsNullOrWhiteSpace(parameters["page"]) && double.TryParse(parameters["page"], out val))
                ((dynamic)expandoObj).page = val;

            // Same copy from the ExpandoObject into the route dictionary as in the FiltersDTO
            // overload.
            foreach (var item in (IDictionary<string, Object>)expandoObj)
            {
                routeValueDictionary.Add(item.Key, item.Value);

            }
            return routeValueDictionary;
        }



        RouteValueDictionary NameValueCollectionToRouteValueDictionary(NameValueCollection parameters)
        {

            RouteValueDictionary routeValueDictionary = new RouteValueDictionary();

            var query = (from parameter in parameters.AllKeys
                         from value in parameters.GetValues(parameter)
                         select new { key = parameter, value = value }).ToList();

            foreach (var item in query)
            {
                routeValueDictionary.Add(item.key, item.value);
            }

            return routeValueDictionary;
        }
    }
}

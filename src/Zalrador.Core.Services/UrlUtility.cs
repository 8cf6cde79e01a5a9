using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace Zalrador.Core.Services
{
    public static class UrlUtility
    {
        public static string RemoveQueryParameters(string url, params string[] parametersToRemove)
        {
            // A null or empty URL comes back unchanged and is never parsed.
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            var uriBuilder = new UriBuilder(url);
            var queryParams = QueryHelpers.ParseQuery(uriBuilder.Query);
            var filteredQueryParams = new Dictionary<string, StringValues>();

            // Check if the parameter to remove exists in the query string collection
            foreach (var param in queryParams)
            {
                // Keys are matched without regard to case, so "B" in the URL is removed by "b".
                if (!parametersToRemove.Contains(param.Key, StringComparer.OrdinalIgnoreCase))
                {
                    filteredQueryParams.Add(param.Key, param.Value);
                }
            }

            // Rebuild the query string without the specified parameters
            string updatedQueryString = BuildQueryString(filteredQueryParams);
            // When every parameter was removed, the empty string clears the query.
            uriBuilder.Query = updatedQueryString;

            return uriBuilder.ToString();
        }

        private static string BuildQueryString(IDictionary<string, StringValues> queryParams)
        {
            if (queryParams == null || queryParams.Count == 0)
            {
                return string.Empty;
            }

            var builder = new StringBuilder();
            bool isFirstParam = true;

            foreach (var param in queryParams)
            {
                // Each value of a key becomes its own pair, so a=["1","2"] yields "a=1&a=2". A key
                // with no values writes nothing.
                foreach (var data in param.Value)
                {
                    if (!isFirstParam)
                    {
                        builder.Append("&");
                    }
                    builder.Append(Uri.EscapeDataString(param.Key));
                    // A null value writes the bare key with no "=".
                    if (data != null)
                    {
                        builder.Append("=");
                        builder.Append(Uri.EscapeDataString(data));
                    }
                    isFirstParam = false;
                }
            }

            return builder.ToString();
        }
    }
}

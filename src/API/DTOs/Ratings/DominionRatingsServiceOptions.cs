/*
 * Plain settings object holding a username, password, client id and secret, plus separate
 * authentication and ratings endpoint addresses.
 */
namespace Zalrador.Core.Services.Ratings
{
    public class DominionRatingsServiceOptions
    {
        public string username { get; set; }

        public string password { get; set; }

        public string client_id { get; set; }

        public string client_secret { get; set; }

        public string DominionRatingAuthAPI { get; set; }

        public string DominionRatingAPI { get; set; }
    }
}

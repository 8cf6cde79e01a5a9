/*
 * Plain settings object holding a username, a password, and separate authentication and ratings
 * endpoint addresses as strings.
 */
namespace Zalrador.Core.Services.Ratings
{
    public class PodiumRatingsServiceOptions
    {
        public string username { get; set; }

        public string password { get; set; }

        public string PodiumRatingAuthAPI { get; set; }

        public string PodiumRatingAPI { get; set; }
    }
}

/*
 * Carries an access token, a refresh token and an expiry value from an authentication reply.
 */
namespace Zalrador.Core.Services.Ratings
{
    public class DominionAuthResponse
    {
        public string access_token { get; set; }

        public string refresh_token { get; set; }

        public int expires_in { get; set; }
    }
}

/*
 * Shape of an authentication response: one user record carrying an id, an email and a token.
 */
namespace Zalrador.Core.Services.Ratings
{
    public class PodiumAuthDTO
    {
        public PodiumUser user { get; set; }
    }

    public class PodiumUser
    {
        public int id { get; set; }
        public string email { get; set; }
        public string token { get; set; }
    }
}

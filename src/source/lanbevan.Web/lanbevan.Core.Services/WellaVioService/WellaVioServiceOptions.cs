namespace Zalrador.Core.Services.WellaVioService
{
    public class WellaVioFilter
    {

        public long uid { get; set; }

        public int numeroRate { get; set; }

        public double importoAnticipo { get; set; }
    }
}

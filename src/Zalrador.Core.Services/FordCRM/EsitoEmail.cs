/*
 * Carries an id, an esito outcome and an optional ErrorDetail for one email.
 */
namespace Zalrador.Core.Services.FordCRM
{
    public class EsitoEmail
    {
        public string id { get; set; }
        public esito Esito { get; set; }
        public Zalrador.Core.Data.Models.ErrorDetail Errore { get; set; }
    }
}

/*
 * Plain data carrier that pairs an id with an esito value and an ErrorDetail.
 */
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Services.TriumphLeads
{
    public class EsitoEmail
    {
        public string id { get; set; }
        public esito Esito { get; set; }
        public ErrorDetail Errore { get; set; }
    }
}

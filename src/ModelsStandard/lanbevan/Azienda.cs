/*
 * Holds a company's telVendita and telAssistenza numbers, its comuneDto from Sedi.cs, and a list
 * of FornitoreServiziEsterni. Each of those carries an IsValutazioneUsatoEnabled flag with the
 * matching provider, username and password strings.
 */
using System.Collections.Generic;

namespace lanbevan.umbraco.ModelsStandard
{
    public class aziendaDto
    {
        public string telVendita { get; set; }
        public string telAssistenza { get; set; }
        public comuneDto Comune { get; set; }
        public List<FornitoreServiziEsterni> FornitoriServiziEsterni { get; set; }
    }

    public class FornitoreServiziEsterni
    {
        public bool IsValutazioneUsatoEnabled { get; set; }
        public string ProviderValutazioneUsato { get; set; }
        public string UsernameValutazioneUsato { get; set; }
        public string PasswordValutazioneUsato { get; set; }
    }
}

/*
 * Holds a landing page: its urlName, a slider of bannerGenerico2Dto, nested sections as
 * sezioneGenericaDto, and typeStock and modelliCollegati as string lists. Both element classes
 * declare no members.
 */
using System.Collections.Generic;

namespace lanbevan.umbraco.ModelsStandard
{
    public class landingDto
    {
        public string urlName { get; set; }
        public List<bannerGenerico2Dto> slider { get; set; }
        public List<string> typeStock { get; set; }
        public List<sezioneGenericaDto> sezioniNested { get; set; }
        public List<string> modelliCollegati { get; set; }
    }

    public class bannerGenerico2Dto
    {
    }

    public class sezioneGenericaDto
    {
    }
}

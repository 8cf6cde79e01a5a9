/*
 * Declares a section type with no members, used as the element of LandingDto.lpSections.
 */
namespace dratatro.umbraco.ModelsStandard.Generic
{
    public class SezioniDto
    {
    }
}

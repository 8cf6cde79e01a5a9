/*
 * Declares a class with no members, so it carries no data.
 */
namespace dratatro.umbraco.ModelsStandard.Chi_siamo
{
    public class ChiSiamoDto
    {
    }
}

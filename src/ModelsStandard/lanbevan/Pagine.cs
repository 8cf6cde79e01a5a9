/*
 * Declares four page DTOs, none of which has any members.
 */
namespace lanbevan.umbraco.ModelsStandard
{
    public class chisiamoDto
    {
    }

    public class HomeDto
    {
    }

    public class fordserviceDto
    {
    }

    public class ContenutoEditorialeDto
    {
    }
}

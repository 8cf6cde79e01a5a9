/*
 * Holds one news item's int id and its urlName.
 */
namespace lanbevan.umbraco.ModelsStandard
{
    public class newsDto
    {
        public int id { get; set; }
        public string urlName { get; set; }
    }
}

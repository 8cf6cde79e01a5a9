/*
 * Holds one banner as flat data: an int sortOrder for ordering, a nazionale flag, and six string
 * fields, linkUrl among them.
 */
namespace lanbevan.umbraco.ModelsStandard
{
    public class bannerDto
    {
        public int sortOrder { get; set; }
        public bool nazionale { get; set; }
        public string name { get; set; }
        public string linkUrl { get; set; }
        public string titolo { get; set; }
        public string sottotitolo { get; set; }
        public string testoCTA { get; set; }
        public string note { get; set; }
    }
}

/*
 * Holds a company's city and its companyBdcEmail value, both as plain strings.
 */
namespace dratatro.umbraco.ModelsStandard.Azienda
{
    public class CompanyDto
    {
        public string companyCity { get; set; }
        public string companyBdcEmail { get; set; }
    }
}

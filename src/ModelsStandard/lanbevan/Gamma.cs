namespace lanbevan.umbraco.ModelsStandard
{
    public class gammaDto
    {
        public string categoriaModello { get; set; }
    }
}

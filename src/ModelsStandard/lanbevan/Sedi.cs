using System;
using System.Collections.Generic;

namespace lanbevan.umbraco.ModelsStandard
{
    public class sedeDto
    {
        public List<repartoDto> reparti { get; set; }
    }

    public class repartoDto
    {
        public string tipo { get; set; }
        public orariDto orari { get; set; }
    }

    public class orariDto
    {
        public Day lunedi { get; set; }
        public Day martedi { get; set; }
        public Day mercoledi { get; set; }
        public Day giovedi { get; set; }
        public Day venerdi { get; set; }
        public Day sabato { get; set; }
        public Day domenica { get; set; }
    }

    public class Day
    {
        public bool continuato { get; set; }
        public fasciaOrariaDto mattino { get; set; }
        public fasciaOrariaDto pomeriggio { get; set; }
    }

    public class fasciaOrariaDto
    {
        public bool closed { get; set; }
        public string open { get; set; }
        public string close { get; set; }
    }
}

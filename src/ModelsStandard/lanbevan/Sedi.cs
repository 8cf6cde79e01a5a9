/*
 * Describes offices and their opening hours. sediMapsDto pairs map entries with a list of sedeDto.
 * Each sedeDto has its flags, a labels dictionary, its comuneDto and a list of repartoDto. A
 * repartoDto holds a tipo string, a weekly orariDto and a SpecialDay list of dated entries. Both
 * Day and specialHoursDto split a day into a mattino slot and a pomeriggio slot.
 */
using System;
using System.Collections.Generic;

namespace lanbevan.umbraco.ModelsStandard
{
    public class sediMapsDto
    {
        public List<mapsJsonDto> maps { get; set; }
        public List<sedeDto> sedi { get; set; }
    }

    public class mapsJsonDto
    {
    }

    public class sedeDto
    {
        public int id { get; set; }
        public string urlName { get; set; }
        public bool isSedeUfficiale { get; set; }
        public bool principale { get; set; }
        public bool fordStore { get; set; }
        public Dictionary<string, string> labels { get; set; }
        public comuneDto Comune { get; set; }
        public List<repartoDto> reparti { get; set; }
    }

    public class comuneDto
    {
        public string DenominazioneComune { get; set; }
        public string Targa { get; set; }
    }

    public class repartoDto
    {
        public string tipo { get; set; }
        public orariDto orari { get; set; }
        public List<specialHoursDto> SpecialDay { get; set; }
    }

    public class orariDto
    {
        /// <summary>
        /// There is one Day property per weekday, lunedi through domenica. Any day left unset stays
        /// null.
        /// </summary>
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

    public class specialHoursDto
    {
        /// <summary>
        /// day is a full DateTime, so a special entry applies to one date, not to a weekday.
        /// </summary>
        public DateTime day { get; set; }
        public fasciaOrariaDto mattino { get; set; }
        public fasciaOrariaDto pomeriggio { get; set; }
    }

    public class fasciaOrariaDto
    {
        /// <summary>
        /// closed is a separate flag, so a slot can be marked closed whatever open and close hold.
        /// Those two are strings, not times, so their format is whatever the source stores.
        /// </summary>
        public bool closed { get; set; }
        public string open { get; set; }
        public string close { get; set; }
    }
}

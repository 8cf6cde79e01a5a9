/*
 * Lists Sede offices, the same type DealersLocations uses. Each office has a node id and Guid key,
 * a city and province, and a headquarters flag. Its coordinates are kept as latitude and longitude
 * strings rather than numbers.
 */
using System;
using System.Collections.Generic;

namespace dratatro.umbraco.ModelsStandard.Sedi
{
    public class SediDto
    {
        public List<Sede> sedi { get; set; }
    }

    public class Sede
    {
        public int node_id { get; set; }
        public Guid node_key { get; set; }
        public string officeCity { get; set; }
        public string officeProvince { get; set; }
        public bool officeIsHeadquarters { get; set; }
        public string officeLatitude { get; set; }
        public string officeLongitude { get; set; }
    }
}

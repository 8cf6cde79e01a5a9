/*
 * Orders Certification values so Triumph ranks above all others, and the rest follow their own >=
 * ordering.
 */
using Zalrador.Core.Data.Models;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Vehicles
{
    public class TriumphApprovedComparer : IComparer<Certification>
    {
        public int Compare(Certification x, Certification y)
        {
            if (x == y)
                return 0;
            if (x == Certification.Triumph && y != Certification.Triumph)
                return 1;
            if (x != Certification.Triumph && y == Certification.Triumph)
                return -1;
            // Neither side is Triumph here and equality returned earlier, so >= decides.
            if (x >= y)
                return 1;
            return -1;
        }
    }
}

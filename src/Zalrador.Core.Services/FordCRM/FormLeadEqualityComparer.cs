/*
 * Treats two form leads as equal when their IDs match, ignoring every other field, so duplicate
 * leads collapse in sets and lookups.
 */
using Zalrador.Core.Data.Models;
using System.Collections.Generic;

namespace Zalrador.Core.Services.FordCRM
{
    public class FormLeadEqualityComparer : IEqualityComparer<FormLead>
    {
        public bool Equals(FormLead x, FormLead y)
        {
            return x.ID == y.ID;
        }

        /// <summary>
        /// Hashing only the ID keeps the hash consistent with Equals.
        /// </summary>
        public int GetHashCode(FormLead obj)
        {
            return obj.ID.GetHashCode();
        }
    }
}

/*
 * Contract for a buffer of leads keyed by integer lead ID, with add, remove and lookup methods
 * plus direct access to the dictionary.
 */
using System.Collections.Generic;

namespace Zalrador.Core.Services.FordCRM
{
    public interface ILeadsBufferService<T>
    {
        public void AddLeadsToBuffer(Dictionary<int, T> pairs);
        public bool AddLeadToBuffer(int leadID, T lead);
        public bool RemoveLeadToBuffer(int leadID);
        public bool IsLeadInBuffer(int leadID);
        public Dictionary<int, T> Buffer { get; }
    }



}

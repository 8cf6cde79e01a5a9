/*
 * Keeps leads in a dictionary held in memory and keyed by lead ID, where callers add, remove,
 * check and snapshot leads. Add and remove both return true whether or not anything changed.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Zalrador.Core.Services.FordCRM
{
    public class LeadsMemoryBufferService<T> : ILeadsBufferService<T>
    {
        #region Private members

        private Dictionary<int, T> _memoryBuffer = new Dictionary<int, T>();

        #endregion
        #region ILeadsBufferService

        public void AddLeadsToBuffer(Dictionary<int, T> pairs)
        {
            // A null dictionary throws here. Each entry goes through AddLeadToBuffer, so duplicate
            // keys keep the stored value.
            foreach (KeyValuePair<int, T> keyValuePair in pairs)
                AddLeadToBuffer(keyValuePair.Key, keyValuePair.Value);
        }

        public bool AddLeadToBuffer(int leadID, T lead)
        {
            // The first value stored for an ID wins: adding 7→A and then 7→B leaves A.
            if (_memoryBuffer.ContainsKey(leadID) == false)
                _memoryBuffer.Add(leadID, lead);

            return true;
        }

        public bool RemoveLeadToBuffer(int leadID)
        {
            if (_memoryBuffer.ContainsKey(leadID))
                _memoryBuffer.Remove(leadID);

            return true;
        }

        public bool IsLeadInBuffer(int leadID)
        {
            return _memoryBuffer.ContainsKey(leadID);
        }

        public Dictionary<int, T> Buffer
        {
            get
            {
                // Returns a new dictionary, so callers can't change the buffer through it. The T
                // values are the same references, not copies.
                return new Dictionary<int, T>(_memoryBuffer);
            }
        }

        #endregion
    }
}

/*
 * Data-contract pair of integers From and To, both serialized as data members; the constructor
 * just stores them.
 */
using System;
using System.Runtime.Serialization;

namespace LogViewLib
{
    [DataContract]
    public struct Range
    {
        [DataMember]
        public int From;
        [DataMember]
        public int To;

        public Range(int from, int to)
        {
            From = from;
            To = to;
        }
    }
}

using System;
using System.Collections;

namespace LogViewLib
{
    /// <summary>
    /// The path definitions of an analysis set, each a sequence of checkpoints.
    /// </summary>
    public class PathDefinitionList : CollectionBase
    {
        public PathDefinition this[int index]
        {
            get { return ((PathDefinition)List[index]); }
            set { List[index] = value; }
        }

        public int Add(PathDefinition value)
        {
            return (List.Add(value));
        }
    }
}

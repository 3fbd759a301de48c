/*
 * Serializable named sequence of checkpoint flag definitions; a new one is named '(new)' and has
 * an empty list.
 */
using System;

namespace LogViewLib
{
    [Serializable]
    public class PathDefinition
    {
        public string Name;
        public FlagDefinitionList Checkpoints;

        public PathDefinition()
        {
            Name = "(new)";
            Checkpoints = new FlagDefinitionList();
        }
    }
}

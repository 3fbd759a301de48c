/*
 * Wraps CollectionBase as a list typed to FlagDefinition, passing each operation on to the inner
 * List.
 */
using System;
using System.Collections;

namespace LogViewLib
{
    public class FlagDefinitionList : CollectionBase
    {
        public FlagDefinition this[int index]
        {
            // The cast throws InvalidCastException if an object of another type was stored through
            // the untyped IList interface.
            get { return ((FlagDefinition)List[index]); }
            set { List[index] = value; }
        }
        
        public int Add(FlagDefinition value)
        {
            // Returns the new element's index, which equals the count before the add.
            return (List.Add(value));
        }
        
        public int IndexOf(FlagDefinition value)
        {
            // Matching uses Equals and gives -1 when no element matches.
            return (List.IndexOf(value));
        }
        
        public void Insert(int index, FlagDefinition value)
        {
            List.Insert(index, value);
        }
        
        public void Remove(FlagDefinition value)
        {
            List.Remove(value); 
        }

        public bool Contains(FlagDefinition value)
        {
            return (List.Contains(value));
        }
    }
}

/*
 * Wraps a row format name so it can be bound, sorted and compared. Equality and hashing use only
 * Description, so two wrappers with the same name but different IsDefault flags are equal.
 * Comparing with a non-wrapper returns 0, and ToString returns the name for display in messages.
 */
using System;

namespace EvvaRex.DB_Manager
{
    public class StyleNameWrapper : IComparable
    {
        public String Description { get; set; }

        public bool IsDefault { get; set; }

        public override bool Equals(object obj)
        {
            StyleNameWrapper c = obj as StyleNameWrapper;
            if (c == null)
                return false;
            return Description == c.Description;
        }

        public override int GetHashCode()
        {            
            return Description.GetHashCode();
        }

        public int CompareTo(object obj)
        {
            StyleNameWrapper c = obj as StyleNameWrapper;
            if (c == null)
                return 0;
            return Description.CompareTo(c.Description);
        }

        public override string ToString()
        {
            return Description;
        }
    }
}

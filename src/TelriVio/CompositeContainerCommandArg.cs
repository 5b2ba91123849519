/*
 * The argument passed to OpenBlackBoard. A room fills only ID and IsRoom. A layout item fills the
 * control, the title, the default blackboard screen ID and its stored Left and Top.
 */
using System;
using BoardSharedStructures;
using BoardUtilities;

namespace TelriVio
{
    public class CompositeContainerCommandArg
    {
        public IBoardToolboxControlWithLayout Control { get; set; }
        public Guid ID { get; set; }
        public string Title { get; set; }
        public bool IsRoom { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
    }
}

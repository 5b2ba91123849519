using System.Windows;

namespace TelriVio
{
    /// <summary>
    /// Arguments passed to callers when performing drag drop
    /// </summary>
    public class DragDropEventArgs : System.EventArgs
    {
        /// <summary>
        /// Reference to the dragged data
        /// </summary>
        private object m_DragDropData;
        /// <summary>
        /// Position of the drop
        /// </summary>
        private Point m_Position;

        /// <summary>
        /// Returns the position of mouse release during drop.
        /// </summary>
        public Point Position
        {
            // Settable so a handler can adjust the drop point after construction, unlike the
            // dragged data, which is read-only.
            get { return m_Position; }
            set{m_Position = value;}
        }
        
        /// <summary>
        /// Returns the item being 'dragged'.
        /// </summary>
        public object DragDropData
        {
            get { return m_DragDropData; }
        }

        /// <summary>
        /// Constructor for drag drop arguments
        /// </summary>
        /// <param name="DragDropData">Object to drag and drop</param>
        /// <param name="position">Position of the drop</param>
        public DragDropEventArgs(object DragDropData, Point position)
        {
            // The data is held as given, with no copy; handlers see the same object that was
            // dragged.
            m_DragDropData = DragDropData;
            m_Position = position;
        }
    }
}

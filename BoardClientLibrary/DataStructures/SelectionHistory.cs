using System.Collections.Generic;
using BoardSharedStructures;

namespace BoardClientLibrary.DataStructures
{
    /// <summary>The selections made one after the other on a database, to move back and forward among them.</summary>
    public class SelectionHistory
    {
        private readonly List<List<UserSelection>> _selections = new List<List<UserSelection>>();
        private int _current = -1;

        /// <summary>The selection shown now; null before the first one.</summary>
        public List<UserSelection> CurrentSelection
        {
            get { return _current < 0 ? null : _selections[_current]; }
        }

        public bool CanMoveBack
        {
            get { return _current > 0; }
        }

        public bool CanMoveForward
        {
            get { return _current < _selections.Count - 1; }
        }

        /// <summary>Makes the selection the current one; the selections that were ahead of the current one are dropped.</summary>
        public void AddSelection(List<UserSelection> selection)
        {
            _selections.RemoveRange(_current + 1, _selections.Count - _current - 1);
            _selections.Add(selection);
            _current = _selections.Count - 1;
        }

        public void MoveBack()
        {
            if (CanMoveBack)
                _current--;
        }

        public void MoveForward()
        {
            if (CanMoveForward)
                _current++;
        }

        public void Clear()
        {
            _selections.Clear();
            _current = -1;
        }
    }
}

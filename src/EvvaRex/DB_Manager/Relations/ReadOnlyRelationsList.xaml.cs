/*
 * Shows the elements of one entity as a list and tracks which of them are selected relative to a
 * starting set. SelectedElements starts as a copy of InitialSelectedElements, and each selection
 * change updates it. ElementsAdded and ElementsRemoved are kept as the net difference from that
 * starting set. When the list's item containers are generated, items whose element is already
 * selected are marked selected, which in turn runs the selection handler. The element list itself
 * is loaded once, on the first read of Elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoardClientLibrary;
using BoardClientLibrary.DataStructures;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace EvvaRex.DB_Manager.Relations
{
    public partial class ReadOnlyRelationsList : ContentControl
    {
        #region Variables

        private bool _allowMultipleSelection = false;
        private Entity _entity = null;
        public Entity Entity
        {
            get
            {
                return _entity;
            }
        }

        private string _dbName = null;

        #region Elements

        private List<Element> _elements = null;
        public List<Element> Elements
        {
            get
            {
                if (_elements == null)
                {
                    // Loaded on first read with an empty search string and SearchOption.NoSearch;
                    // later reads reuse the same list.
                    _elements = new EntityElementsList(_entity, _dbName, string.Empty, SearchOption.NoSearch).Elements;
                }
                return _elements;
            }
        }

        private IList<int> _initialSelectedElements = null;
        public IList<int> InitialSelectedElements
        {
            get
            {
                if (_initialSelectedElements == null)
                {
                    _initialSelectedElements = new List<int>();
                }
                return _initialSelectedElements;
            }
        }

        private List<int> _selectedElements = null;
        public IList<int> SelectedElements
        {
            get
            {
                if (_selectedElements == null)
                {
                    _selectedElements = new List<int>();
                    // A separate copy, so selection changes never alter InitialSelectedElements.
                    _selectedElements.AddRange(InitialSelectedElements);
                }
                return _selectedElements;
            }
        }

        private IList<int> _elementsAdded = null;
        public IList<int> ElementsAdded
        {
            get
            {
                if (_elementsAdded == null)
                {
                    _elementsAdded = new List<int>();
                }
                return _elementsAdded;
            }
        }

        private IList<int> _elementsRemoved = null;
        public IList<int> ElementsRemoved
        {
            get
            {
                if (_elementsRemoved == null)
                {
                    _elementsRemoved = new List<int>();
                }
                return _elementsRemoved;
            }
        }

        #endregion

        #endregion

        public ReadOnlyRelationsList(Entity entity, IList<int> selectedElements, string dbName, bool allowMultipleSelection)
        {
            _entity = entity;
            _dbName = dbName;
            // Kept as passed; a null list is replaced by an empty one on the first read of
            // InitialSelectedElements.
            _initialSelectedElements = selectedElements;
            // Rejects a null entity or an empty database name before any UI is built.
            CheckFields();
            _allowMultipleSelection = allowMultipleSelection;
            InitializeComponent();
            ElementsList.SelectionMode = _allowMultipleSelection ? SelectionMode.Multiple : SelectionMode.Single;
            ElementsList.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
            ElementsList.SelectionChanged += new SelectionChangedEventHandler(ElementsList_SelectionChanged);
        }

        #region Initialization

        private void CheckFields()
        {
            if (_entity == null)
            {
                throw new BoardClientException(Localize.Me("More entity cannot be null"));
            }
            if (_dbName == null || _dbName.Equals(string.Empty))
            {
                throw new BoardClientException(Localize.Me("DB name cannot be null"));
            }
        }

        #endregion

        private void ElementsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (Element element in e.RemovedItems)
            {
                // Deselecting an initially selected element records a removal, while deselecting
                // one added in this session cancels that addition. Example: with initial {5},
                // deselecting 5 gives Removed {5}, and selecting then deselecting 8 leaves Added
                // empty.
                SelectedElements.Remove(element.Idx);
                if (InitialSelectedElements.Contains(element.Idx))
                {
                    ElementsRemoved.Add(element.Idx);
                }
                else
                {
                    ElementsAdded.Remove(element.Idx);
                }
            }
            foreach (Element element in e.AddedItems)
            {
                // Skips elements already tracked; this covers the initial elements that
                // ItemContainerGenerator_StatusChanged selects, so no addition is recorded for
                // them.
                if (!SelectedElements.Contains(element.Idx))
                {
                    SelectedElements.Add(element.Idx);
                    if (!InitialSelectedElements.Contains(element.Idx))
                    {
                        ElementsAdded.Add(element.Idx);
                    }
                    else
                    {
                        // Reselecting an initially selected element cancels its earlier removal;
                        // e.g. with initial {5}, deselecting then reselecting 5 leaves Removed
                        // empty.
                        ElementsRemoved.Remove(element.Idx);
                    }
                }
            }
        }

        void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            ItemContainerGenerator generator = sender as ItemContainerGenerator;
            if (generator != null)
            {
                // Acts only once containers exist; an item without a container yet returns null
                // below and is skipped.
                if (generator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                {
                    for (int i = 0; i < ElementsList.Items.Count; i++)
                    {
                        ListBoxItem item = generator.ContainerFromIndex(i) as ListBoxItem;
                        if (item != null)
                        {
                            // Item i is matched to _elements[i], so the list's items must be in
                            // the same order as Elements; selection is only ever set here, never
                            // cleared.
                            if (SelectedElements.Contains(_elements[i].Idx))
                            {
                                if (!item.IsSelected)
                                {
                                    item.IsSelected = true;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

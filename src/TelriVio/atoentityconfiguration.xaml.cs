using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardSharedStructures;
using TelriVio.EvvaRex;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace TelriVio
{
    /// <summary>
    /// Implements the ATO Configuration Window
    /// </summary>
    public partial class ATOEntityConfiguration : BoardBindableUserControl
    {
        #region Private fields

        private readonly ITunerControl m_SelectOnlyThisTuner;
        private System.Collections.ObjectModel.ObservableCollection<ATOEntityConfigurationStructure> m_dataSource;
        private readonly string m_CurrentDatabase;

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the data source of ATOEntityConfigurationStructure objects to be shown in the grid.
        /// </summary>
        /// <value>The data source.</value>
        public System.Collections.ObjectModel.ObservableCollection<ATOEntityConfigurationStructure> DataSource
        {
            get { return m_dataSource ?? (m_dataSource = new System.Collections.ObjectModel.ObservableCollection<ATOEntityConfigurationStructure>()); }
        }

        /// <summary>
        /// Gets the current configuration according to the current state of the control.
        /// </summary>
        /// <value>The configuration.</value>
        public ATOEntityConfigurationHashtable Configuration
        {
            get
            {
                ATOEntityConfigurationHashtable retVal = new ATOEntityConfigurationHashtable();
                foreach (var element in DataSource)
                {
                    // Add throws on a duplicate key; the constructor keeps EntityIdx unique within
                    // DataSource, so this holds unless rows are added later with repeated indexes.
                    retVal.Add(element.EntityIdx, element);
                }
                return retVal;
            }
        }

        /// <summary>
        /// Gets the OK button.
        /// </summary>
        /// <value>The OK button.</value>
        public System.Windows.Controls.Button ButtonOK { get { return btnOK; } }

        /// <summary>
        /// Gets the Title of the window.
        /// </summary>
        /// <value>The Title.</value>
        public string Title { get { return BoardUtilities.Globalization.Localize.Me("ATO entities configuration"); } }

        /// <summary>
        /// Gets the list of buttons in the Explorer, to be used as part of the window.
        /// </summary>
        /// <returns></returns>
        public Button[] GetButtons()
        {
            return new Button[] { this.btnOK, this.btnCancel };
        }
        /// <summary>
        /// Gets the current database of the Tuners provided on the constructor
        /// </summary>
        public string CurrentDatabase
        {
            get { return m_CurrentDatabase; }
        }
        /// <summary>
        /// Gets the Tuner provided on the constructor to only show his entities.
        /// </summary>
        public ITunerControl SelectOnlyThisTuner
        {
            get { return this.m_SelectOnlyThisTuner; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ATOEntityConfiguration"/> class.
        /// </summary>
        /// <param name="tunersList">The tuners list.</param>
        /// <param name="savedConfig">The saved config.</param>
        public ATOEntityConfiguration(IEnumerable<ITunerState> tunersList, ATOEntityConfigurationHashtable savedConfig, ITunerControl selectOnlyThisTuner)
        {
            // Works on a XAML clone so that renaming and re-homing the saved rows below does not
            // touch the caller's savedConfig instance.
            var oldConfig = Cloner.XamlClone<ATOEntityConfigurationHashtable>(savedConfig);
            this.m_SelectOnlyThisTuner = selectOnlyThisTuner;

            // Ugly code to put the indicated tuner first
            if (selectOnlyThisTuner != null)
                tunersList = tunersList.OrderBy(x => !Object.ReferenceEquals(x, selectOnlyThisTuner));

            foreach (var tuner in tunersList)
            {
                // Overwritten on every pass, so CurrentDatabase ends up as the database of the
                // last tuner in the ordered list, while each row records the database current at
                // the time it was added.
                m_CurrentDatabase = tuner.DataBaseName;
                // Only the first tuner that selects a given entity adds it; tuners whose selected
                // entity is already listed, or whose SelectedEntityIdx is zero or negative, add
                // nothing.
                if (DataSource.Count(configStr => configStr.EntityIdx == tuner.SelectedEntityIdx) == 0 && tuner.SelectedEntityIdx > 0)
                {
                    Entity entity = BoardContext.Current.GetDataDictionary(tuner.DataBaseName).Entities[tuner.SelectedEntityIdx];
                    // Temporal and time entities are skipped entirely, together with their
                    // aggregations.
                    if (!entity.IsTemporal && !entity.IsTime)
                    {
                        // A saved row keeps its DefaultElementIdx; only its display name and
                        // database are refreshed from the dictionary.
                        if (oldConfig != null && oldConfig.ContainsKey(entity.Idx))
                        {
                            oldConfig[entity.Idx].Name = entity.Extended;
                            oldConfig[entity.Idx].Database = m_CurrentDatabase;
                            DataSource.Add(oldConfig[entity.Idx]);
                        }
                        else
                        {
                            DataSource.Add(
                                new ATOEntityConfigurationStructure
                                {
                                    Name = entity.Extended,
                                    EntityIdx = entity.Idx,
                                    Database = m_CurrentDatabase
                                });
                        }

                        // Aggregations of the selected entity are listed right after it, indented
                        // by six spaces in Name so they read as children; an aggregation already
                        // present from an earlier tuner is not added twice.
                        foreach (var aggregated in entity.MoreAggregate.Select(BoardContext.Current.GetDataDictionary(tuner.DataBaseName).GetEntity))
                        {
                            if (DataSource.Count(configStr => configStr.EntityIdx == aggregated.Idx) == 0)
                            {
                                if (oldConfig != null && oldConfig.ContainsKey(aggregated.Idx))
                                {
                                    oldConfig[aggregated.Idx].Name = "      " + aggregated.Extended;
                                    oldConfig[aggregated.Idx].Database = m_CurrentDatabase;
                                    DataSource.Add(oldConfig[aggregated.Idx]);
                                }
                                else
                                {
                                    DataSource.Add(
                                        new ATOEntityConfigurationStructure
                                        {
                                            Name = "      " + aggregated.Extended,
                                            EntityIdx = aggregated.Idx,
                                            Database = m_CurrentDatabase
                                        });
                                }
                            }
                        }
                    }
                }
            }
            // The list is filled before InitializeComponent, so the grid's first binding already
            // sees the complete DataSource.
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Handles the SelectionChanged event of the Element combo box, to notify the entity.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void ElementCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ElementCombo cb = (ElementCombo)sender;

            foreach (ATOEntityConfigurationStructure configStr in this.DataSource)
            {
                if (configStr.EntityIdx == cb.CurrentEntity.Idx)
                {
                    Element elem = cb.SelectedItem as Element;
                    // A cleared selection is stored as 0, the same value that ElementCombo_Loaded
                    // treats as no default.
                    configStr.DefaultElementIdx = elem == null ? 0 : elem.Idx;
                    break;
                }
            }
        }
        /// <summary>
        /// Handles the Loaded event of the ComboBox Element.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ElementCombo_Loaded(object sender, RoutedEventArgs e)
        {
            ElementCombo elemCombo = (ElementCombo)sender;
          
            // Unsubscribed at once so the default is applied only on the first load, not again
            // when the combo is reloaded.
            elemCombo.Loaded -= ElementCombo_Loaded;
            try
            {
                
                foreach (ATOEntityConfigurationStructure configStr in this.DataSource)
                {
                    if (configStr.EntityIdx == elemCombo.CurrentEntity.Idx && configStr.DefaultElementIdx > 0)
                    {
                        Element elem = ServiceLocator.BoardServerService.GetElementByIdx(configStr.Database, elemCombo.CurrentEntity.Idx, configStr.DefaultElementIdx);
                        bool found = false;

                        // The saved default may not be among the items the combo currently offers;
                        // it is then appended to the filtered list so it can still be selected.
                        foreach (Element availableElem in elemCombo.ItemsSource)
                        {
                            if (availableElem.Idx == elem.Idx)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            var filteredElements = elemCombo.GetFilteredElements(null);
                            filteredElements.Add(elem);
                            elemCombo.ItemsSource = filteredElements;
                        }

                        // Setting SelectedItem can raise SelectionChanged, which writes the same
                        // Idx back into the row.
                        elemCombo.SelectedItem = elem;
                        break;
                    }
                }
            }
            catch { }            
        }
    }
}

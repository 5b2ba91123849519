/*
 * Lets the user choose which entities a block totals by. On initialization the block's current
 * TotalBy entities are preselected in the list box, and the OK button writes the selection back to
 * the block. The entities offered come from the data dictionary of the block's database: the
 * normal set for data-flow layouts, the user-view set otherwise.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using BoardSharedStructures;
using BoardBaseClasses;

namespace BoardLayoutConfigurator
{
    /// <summary>
    /// Interaction logic for TotalByWindow.xaml
    /// </summary>
    public partial class TotalByWindow : UserControl, IBoardBaseWindow
    {
        bool m_isOffice = false;
        public bool IsOfficeAddIn
        {
            set
            {
                m_isOffice = value;
            }
            get
            {
                return m_isOffice;
            }
        }

        #region Properties

        public BoardSharedStructures.Block block { get; set; }
        public bool isDataFlow { get; set; }

        public ReadOnlyCollection<Entity> Entities
        {
            get
            {
                if (this.isDataFlow)
                {
                    return BoardContext.Current.GetDataDictionary(this.block.DatabaseName).Entities_Normal;
                }

                return BoardContext.Current.GetDataDictionary(this.block.DatabaseName).Entities_Normal__UserView;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// These are assigned before InitializeComponent because OnInitialized reads block.TotalBy.
        /// </summary>
        public TotalByWindow(Block b, bool isDataFlowLayout)
        {
            this.block = b;
            this.isDataFlow = isDataFlowLayout;
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            foreach (Entity entity in this.block.TotalBy)
                ListBoxEntities.SelectedItems.Add(entity);
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first makes the selection replace the earlier totals rather than add to
            // them; with nothing selected, the block ends with none.
            this.block.TotalByIdxs.Clear();
            
            foreach (Entity entity in ListBoxEntities.SelectedItems)
                this.block.AddTotalBy(entity);
        }

        #endregion
    }
}

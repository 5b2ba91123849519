/*
 * Keeps an expression string and a target block for a data-flow step, and keeps both in step with
 * a layout window. SetHandlers subscribes to the window's block-removed and block-moved events,
 * which rewrite variable letters inside the expression through
 * LayoutUtils.ReplaceAlgorithmVariables. It also subscribes to the window's "Blocks" change, which
 * makes bindings re-read TargetBlock. Only the block's ID is stored, and it is resolved against
 * the combo's item list on each read. Each SetHandlers call needs a matching RemoveHandlers call
 * on the same window, or the window keeps invoking this control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;

namespace EvvaRex.BoardProcedures
{
    /// <summary>
    /// Interaction logic for DataFlowExpressionControl.xaml
    /// </summary>
    [Serializable]
    public partial class DataFlowExpressionControl : BoardBindableUserControl
    {
        #region Fields (2)

        /// <summary>
        /// Only the ID is kept; Guid.Empty means no target.
        /// </summary>
        Guid m_TargetBlock;
        string m_Expression;

        #endregion Fields

        #region Constructors (1)

        public DataFlowExpressionControl()
            : base()
        {
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Methods (3)

        /// <summary>
        /// Differs from the removal handler only in the final true passed to
        /// ReplaceAlgorithmVariables; with update false the expression is left unchanged.
        /// </summary>
        void CoreLayout_BlockMoved(string firstLetter, string secondLetter, bool update)
        {
            if (update)
            {
                Expression = LayoutUtils.ReplaceAlgorithmVariables(firstLetter, secondLetter, Expression, true);
            }
        }

        void CoreLayout_BlockRemoved(string firstLetter, string secondLetter, bool update)
        {
            if (update)
            {
                Expression = LayoutUtils.ReplaceAlgorithmVariables(firstLetter, secondLetter, Expression, false);
            }
        }

        #endregion Methods

        #region Properties (2)
        // Public Properties (1) 

        public string Expression
        {
            get
            {
                // Null is turned into an empty string on first read, so the getter never returns
                // null, even after null has been assigned.
                return m_Expression ?? (m_Expression = string.Empty);
            }
            set
            {
                m_Expression = value;
                NotifyPropertyChanged("Expression");
            }
        }

        // Public Properties (1) 

        public Block TargetBlock
        {
            get
            {
                // Anything other than a List<Block> as ItemsSource, including null, counts as no
                // list.
                var l = CubesCombo.ItemsSource as List<Block>;
                var swx = l != null ? l.FirstOrDefault(b => b.ID == m_TargetBlock) : null;
                // An unresolved ID is cleared, so a later list that does contain that block will
                // not select it again.
                if (swx == null) m_TargetBlock = Guid.Empty;
                return swx;
            }
            set
            {
                // Assigning null keeps the previous ID but still raises the notification.
                if (value != null)
                {
                    m_TargetBlock = value.ID;
                }
                NotifyPropertyChanged("TargetBlock");
            }
        }

        #endregion Properties

        internal void SetHandlers(BoardLayoutConfigurator.LayoutWindow lw)
        {
            lw.BlockRemoved += new BoardLayoutConfigurator.LayoutWindow.BlockChangedHandler(CoreLayout_BlockRemoved);
            lw.BlockMoved += new BoardLayoutConfigurator.LayoutWindow.BlockChangedHandler(CoreLayout_BlockMoved);
            lw.PropertyChanged += lw_PropertyChanged;
        }

        void lw_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Blocks")
            {
                // Resolved against the current list before clearing. Clearing and notifying makes
                // bindings see null, and re-assigning then restores the ID and notifies again. If
                // b is null, the ID stays empty.
                var b = TargetBlock;
                m_TargetBlock = Guid.Empty;
                NotifyPropertyChanged("TargetBlock");
                TargetBlock = b;
            }
        }

        internal void RemoveHandlers(BoardLayoutConfigurator.LayoutWindow lw)
        {
            // Removal with a fresh delegate works because delegates compare equal on target and
            // method.
            lw.BlockRemoved -= new BoardLayoutConfigurator.LayoutWindow.BlockChangedHandler(CoreLayout_BlockRemoved);
            lw.BlockMoved -= new BoardLayoutConfigurator.LayoutWindow.BlockChangedHandler(CoreLayout_BlockMoved);
            lw.PropertyChanged -= lw_PropertyChanged;
        }
    }
}

using System.Collections.Generic;
using BoardSharedStructures;
using BoardBaseClasses;
using System.Windows;
using System.Windows.Controls;
using ValetSharedStructures;
using LayoutAnalysis;
using BoardSharedStructures.Security;

namespace TelriVio
{
    /// <summary>
    /// Cube selection combobox control.
    /// </summary>
    public partial class CubeSelectionComboBox : BoardBindableUserControl
    {
        /// <summary>
        /// Used to store the current DD.
        /// </summary>
        private DataDictionary m_dd = null;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CubeSelectionComboBox"/> class.
        /// </summary>
        public CubeSelectionComboBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Two-way by default, so a selection in the drop-down writes back to the bound source
        /// without setting Mode in XAML.
        /// </summary>
        public static readonly DependencyProperty CubeProperty =
           DependencyProperty.Register("Cube",
                                       typeof(Cube),
                                       typeof(CubeSelectionComboBox),
                                       new FrameworkPropertyMetadata((Cube)null,
                                                                     FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Gets or sets the cube.
        /// </summary>
        /// <value>The cube.</value>
        public Cube Cube
        {
            get { return (Cube)GetValue(CubeProperty); }
            set { SetValue(CubeProperty, value); }
        }

        #region Events

        /// <summary>
        /// Checks if the current property has changed.
        /// </summary>
        /// <param name="d">The dependency object</param>
        /// <param name="e">The property changed event arguments.</param>
        private static void DatabaseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CubeSelectionComboBox).m_dd = null;
            (d as CubeSelectionComboBox).NotifyPropertyChanged("CubesList");
        }

        #endregion

        /// <summary>
        /// Changing the database drops the cached data dictionary and re-raises CubesList.
        /// </summary>
        public static readonly DependencyProperty DatabaseProperty =
            DependencyProperty.Register("Database", typeof(string),
                                        typeof(CubeSelectionComboBox), new PropertyMetadata(DatabaseChanged));

        /// <summary>
        /// Gets or sets the database.
        /// </summary>
        /// <value>The database.</value>
        public string Database
        {
            get { return (string)GetValue(DatabaseProperty); }
            set { SetValue(DatabaseProperty, value); }
        }

        /// <summary>
        /// Checks if the current property has changed.
        /// </summary>
        /// <param name="d">The dependency object</param>
        /// <param name="e">The property changed event arguments.</param>
        private static void CoreLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CubeSelectionComboBox).NotifyPropertyChanged("CubesList");
        }

        public static readonly DependencyProperty CoreLayoutProperty =
           DependencyProperty.Register("CoreLayout",
                                       typeof(CoreLayout),
                                       typeof(CubeSelectionComboBox),
                                       new PropertyMetadata(CoreLayoutChanged));
        /// <summary>
        /// Gets or sets the core layout.
        /// </summary>
        /// <value>The core layout.</value>
        public CoreLayout CoreLayout
        {
            get { return (CoreLayout)GetValue(CoreLayoutProperty); }
            set { SetValue(CoreLayoutProperty, value); }
        }

        /// <summary>
        /// Clears the cached data dictionary when it has been invalidated.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void DDDictionaryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CubeSelectionComboBox).m_dd = null;
            (d as CubeSelectionComboBox).NotifyPropertyChanged("CubesList");
        }

        /// <summary>
        /// The bool's value is unused; any change, true to false or back, drops the cached
        /// dictionary and rebuilds the list.
        /// </summary>
        public static readonly DependencyProperty DataDictionaryInvalidatedProperty =
            DependencyProperty.Register("DataDictionaryInvalidated", typeof(bool),
                                        typeof(CubeSelectionComboBox), new PropertyMetadata(DDDictionaryChanged));

        /// <summary>
        /// Gets or sets a value whose change invalidates the cached data dictionary.
        /// </summary>
        /// <value>The data dictionary invalidation flag.</value>
        public bool DataDictionaryInvalidated
        {
            get { return (bool)GetValue(DataDictionaryInvalidatedProperty); }
            set { SetValue(DataDictionaryInvalidatedProperty, value); }
        }

        #region Properties

        /// <summary>
        /// Gets the cubes list.
        /// </summary>
        /// <value>The cubes list.</value>
        public List<Cube> CubesList
        {
            get
            {
                // An empty list rather than null, so the drop-down binding always has a
                // collection; both inputs are needed before any lookup.
                if (Database == null || CoreLayout == null)
                {
                    return new List<Cube>();
                }
                else
                {
                    List<Cube> cubes = new List<Cube>();
                    foreach (Cube cube in LayoutAnalysis.LayoutAnalysis.GetLayoutCubes(this.DataDictionary, CoreLayout))
                    {
                        // Hidden cubes and cubes with no access are left out, so users cannot pick
                        // a cube they cannot read.
                        if (!cube.Hidden && cube.CubeAccessMode != CubeAccessMode.None)
                        {  
                            cubes.Add(cube);
                        }
                    }
                    return cubes;
                }
            }
        }

        /// <summary>
        /// Gets the data dictionary.
        /// </summary>
        /// <value>The data dictionary.</value>
        public DataDictionary DataDictionary
        {
            get
            {
                // Loaded once and cached; it is refreshed by a change to
                // DataDictionaryInvalidated or by a new Database value.
                return m_dd ?? (m_dd = BoardContext.Current.GetDataDictionary(this.Database));
            }
        }
        
        #endregion
    }
    
}

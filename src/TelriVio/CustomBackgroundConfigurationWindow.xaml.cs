/*
 * Lets the user build a background brush: a solid colour, a two-stop linear or radial gradient, or
 * an image taken from the current capsule's media or from an address. The constructor first shows
 * only the tabs allowed by the requested BackgroundTabs value, then InitializeDialog loads a
 * starting brush into the pickers, gradient points, stretch mode and image selection. While the
 * user edits, the bound properties raise change notifications, and GetImageInfo rebuilds the image
 * detail texts whenever the selected media guid, remote address or source mode changes. Clicking
 * OK turns the visible tab's state into a new brush and stores it in TempProperties. The image tab
 * can also add, export and delete capsule media, and on deletion it can clear print template cells
 * that use that image.
 */
using ActiproSoftware.Windows.Controls.ColorSelection;
using BoardBaseClasses;
using BoardCapsuleManager;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using Image = System.Windows.Controls.Image;
using MessageBox = BoardUtilities.BoardMessageBox;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for CustomBackgroundConfiguratorWindow.xaml
    /// </summary>
    public partial class CustomBackgroundConfigurationWindow : BoardBindableUserControl, IComponentConnector
    {
        #region Private variables

        /// <summary>
        /// Start and end points given to a new LinearGradientBrush; the orientation radios and
        /// colour changes rewrite them to horizontal or vertical pairs.
        /// </summary>
        private Point m_gradientStartPoint;
        private Point m_gradientStopPoint;
        /// <summary>
        /// Holds the brush built by okButton_Click; it stays unchanged until OK is pressed on one
        /// of tabs 0 to 2.
        /// </summary>
        private Object m_tempProperties;
        private Stretch m_stretchOption;
        /// <summary>
        /// The brush the dialog was opened with, replaced by null or Transparent when the reset and
        /// transparent buttons reload the dialog.
        /// </summary>
        private Brush m_BackgroundBrush = null;
        /// <summary>
        /// Picks which branch GetImageInfo uses: cached capsule media, a remote address, or
        /// Preview, which clears all detail texts.
        /// </summary>
        private ImageSourceType m_imageSource;
        private GradientType m_selectedGradient;
        private Guid m_selectedImageGuid;
        /// <summary>
        /// 0 is the solid tab, 1 the gradient tab and 2 the image tab; okButton_Click relies on
        /// this numbering.
        /// </summary>
        private int m_selectedTabIndex;
        private string m_remoteUri;
        private string m_imageSourcePath;
        private string m_completeFileName;
        private string m_fileName;
        private string m_fileType;
        private string m_fileSize;
        private string m_fileDimension;
        private string m_lastModified;
        /// <summary>
        /// Set only in the constructor and exposed read-only through DisableStretchOption.
        /// </summary>
        private readonly bool m_disableStretchOption;

        #endregion

        #region Properties

        public Button CancelButton
        {
            get { return _cancelButton; }
        }

        public Button OkButton
        {
            get { return _okButton; }
        }

        /// <summary>
        /// Builds a new sorted list from the capsule's media on every read, so raising a change
        /// notification is enough to make bindings show added or removed media.
        /// </summary>
        public ICollection CapsuleMediaFiles
        {
            get
            {
                // With no open capsule the list is null, not empty.
                if (BoardContext.Current.CurrentCapsule == null)
                {
                    return null;
                }

                ArrayList mediaList = new ArrayList(BoardContext.Current.CurrentCapsule.MediaMetaData.Values);
                mediaList.Sort(new MediaMetaDataComparer());
                return mediaList;
            }
            // The assigned value is ignored; setting this only raises the change notification.
            set
            {
                NotifyPropertyChanged("CapsuleMediaFiles");
            }
        }

        public Point GradientStartPoint
        {
            get { return m_gradientStartPoint; }
            set
            {
                m_gradientStartPoint = value;
                NotifyPropertyChanged("GradientStartPoint");
            }
        }

        public Point GradientStopPoint
        {
            get { return m_gradientStopPoint; }
            set
            {
                m_gradientStopPoint = value;
                NotifyPropertyChanged("GradientStopPoint");
            }
        }

        public Object TempProperties
        {
            get { return m_tempProperties; }
            set { m_tempProperties = value; }
        }

        public Stretch StretchOption
        {
            get { return m_stretchOption; }
            set
            {
                m_stretchOption = value;
                NotifyPropertyChanged("StretchOption");
            }
        }

        public ImageSourceType ImageSource
        {
            get { return m_imageSource; }
            set
            {
                m_imageSource = value;
                NotifyPropertyChanged("ImageSource");
            }
        }

        public GradientType SelectedGradient
        {
            get { return m_selectedGradient; }
            set
            {
                m_selectedGradient = value;
                NotifyPropertyChanged("SelectedGradient");
            }
        }

        /// <summary>
        /// Assigning the guid also refreshes the image details, so both of them change together.
        /// </summary>
        public Guid SelectedImageGuid
        {
            get { return m_selectedImageGuid; }
            set
            {
                m_selectedImageGuid = value;
                // GetImageInfo runs before the notifications so the detail texts already match the
                // new guid when bindings react to SelectedImagePath.
                GetImageInfo();
                NotifyPropertyChanged("SelectedImageGuid");
                NotifyPropertyChanged("SelectedImagePath");
            }
        }

        /// <summary>
        /// The cached copy of a media file is named with the guid's default string form and no
        /// extension, inside the capsule manager's temporary media directory.
        /// </summary>
        public string SelectedImagePath
        {
            get { return BoardCapsuleManager.BoardCapsuleManager.TMP_MEDIA_DIRECTORY + SelectedImageGuid; }
        }

        public int SelectedTabIndex
        {
            get { return m_selectedTabIndex; }
            set
            {
                m_selectedTabIndex = value;
                NotifyPropertyChanged("SelectedTabIndex");
            }
        }

        /// <summary>
        /// The address is stored only if it parses as an absolute Uri; an empty string skips the
        /// check and is stored as is.
        /// </summary>
        public string RemoteUri
        {
            get { return m_remoteUri; }
            set
            {
                try
                {
                    if (!string.IsNullOrEmpty(value.ToString()))
                    {
                        // The Uri object is created only to validate the text: a relative string
                        // such as "image.png" throws and leaves the old address in place, while an
                        // absolute local path such as one from browseButton_Click is accepted as a
                        // file URI.
                        Uri inputUri = new Uri(value.ToString());
                    }

                    m_remoteUri = value;
                    // Refreshing the details here is what fills the file name and type for remote
                    // images; in Cache mode the call re-reads the cached file instead.
                    GetImageInfo();
                    NotifyPropertyChanged("RemoteUri");
                    NotifyPropertyChanged("ImageSourcePath");
                }
                catch
                {
                    // Reached whenever the validation above throws; the field and the detail texts
                    // keep their previous values.
                    MessageBox.Show("Please enter a valid address.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        public string ImageSourcePath
        {
            get { return m_imageSourcePath; }
            set
            {
                m_imageSourcePath = value;
                NotifyPropertyChanged("ImageSourcePath");
            }
        }

        public string CompleteFileName
        {
            get { return m_completeFileName; }
            set
            {
                m_completeFileName = value;
                NotifyPropertyChanged("CompleteFileName");
            }
        }

        public string FileName
        {
            get { return m_fileName; }
            set
            {
                m_fileName = value;
                NotifyPropertyChanged("FileName");
            }
        }

        public string FileType
        {
            get { return m_fileType; }
            set
            {
                m_fileType = value;
                NotifyPropertyChanged("FileType");
            }
        }

        public string FileSize
        {
            get { return m_fileSize; }
            set
            {
                m_fileSize = value;
                NotifyPropertyChanged("FileSize");
            }
        }

        public string FileDimension
        {
            get { return m_fileDimension; }
            set
            {
                m_fileDimension = value;
                NotifyPropertyChanged("FileDimension");
            }
        }

        public string LastModified
        {
            get { return m_lastModified; }
            set
            {
                m_lastModified = value;
                NotifyPropertyChanged("LastModified");
            }
        }

        /// <summary>
        /// Read-only; its value comes from the constructor argument.
        /// </summary>
        public bool DisableStretchOption
        {
            get { return m_disableStretchOption; }
        }

        /// <summary>
        /// Return the opacity value of gradient from of the current background
        /// </summary>
        public int GradientFromOpacity
        {
            // Converts the picker's 0 to 255 alpha into a 0 to 100 percentage by truncation; for
            // example alpha 128 gives 128 / 2.55 = 50.19, shown as 50.
            get { return (int)(spectrumColorPickerFrom.A / 2.55); }
            set
            {
                // 100 is handled on its own because 2.55 is not exact in binary, so 100 * 2.55
                // lands just below 255 and the byte cast would truncate it to 254; other values
                // truncate too, for example 50 gives 127.5 and becomes 127.
                spectrumColorPickerFrom.A = (byte)(value == 100 ? 255 : value * 2.55);
                NotifyPropertyChanged("GradientFromOpacity");
            }
        }

        /// <summary>
        /// Return the opacity value of gradient to of the current background
        /// </summary>
        public int GradientToOpacity
        {
            // Same conversion as GradientFromOpacity, applied to the end colour picker.
            get { return (int)(spectrumColorPickerTo.A / 2.55); }
            set
            {
                // Same special case as GradientFromOpacity so that 100 percent maps to a fully
                // opaque 255.
                spectrumColorPickerTo.A = (byte)(value == 100 ? 255 : value * 2.55);
                NotifyPropertyChanged("GradientToOpacity");
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Opens the dialog with the stretch option enabled.
        /// </summary>
        public CustomBackgroundConfigurationWindow(Brush backgroundBrush, BoardUtilities.BackgroundTabs activeTab) : this(backgroundBrush, activeTab, false)
        {
        }

        public CustomBackgroundConfigurationWindow(Brush backgroundBrush, BoardUtilities.BackgroundTabs activeTab, bool disableStretchOption)
        {
            m_BackgroundBrush = backgroundBrush;
            m_disableStretchOption = disableStretchOption;
            // Set before InitializeComponent so bindings created while the markup loads already
            // see Stretch.None.
            StretchOption = Stretch.None;
            InitializeComponent();
            // The linear sample is shown by default; GradientRadioButton_Checked swaps the samples
            // when the gradient type changes.
            linearSample.Visibility = Visibility.Visible;
            radialSample.Visibility = Visibility.Hidden;

            // Must run before InitializeDialog, which loads a brush only when that brush's tab is
            // visible.
            ActivateSelectedItems(activeTab);
            InitializeDialog(backgroundBrush);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Inizialize dialog depending on the starting brush
        /// </summary>
        /// <param name="backgroundBrush">Starting brush</param>
        private void InitializeDialog(Brush backgroundBrush)
        {
            // Opaque default colours are set first, so a null brush (from the reset button) or a
            // brush whose tab is hidden leaves these defaults in the pickers.
            SpectrumSolidColorPicker.SelectedColor = (Color)ColorConverter.ConvertFromString("#FF426899");
            spectrumColorPickerFrom.SelectedColor = (Color)ColorConverter.ConvertFromString("#FF426899");
            spectrumColorPickerTo.SelectedColor = (Color)ColorConverter.ConvertFromString("#FFA4C3EB");

            if (backgroundBrush != null)
            {
                // Brushes.Transparent is a SolidColorBrush, so the transparent button lands here
                // with a fully transparent colour when the solid tab is visible.
                if (backgroundBrush is SolidColorBrush && SolidColor.Visibility == Visibility.Visible)
                {
                    SelectedTabIndex = 0;
                    BrushConverter converter = new BrushConverter();
                    // The colour is read by turning the brush into its string form and converting
                    // that back into a new SolidColorBrush.
                    SolidColorBrush solid = (SolidColorBrush)converter.ConvertFrom(backgroundBrush.ToString());
                    Color solidColor = solid.Color;
                    SpectrumSolidColorPicker.SelectedColor = solidColor;
                    GradientStartPoint = new Point(0, 0.5);
                    GradientStopPoint = new Point(1, 0.5);
                }
                else if (backgroundBrush is LinearGradientBrush && Gradient.Visibility == Visibility.Visible)
                {
                    SelectedTabIndex = 1;
                    SelectedGradient = GradientType.Linear;
                    // Only the first two stops are read, so the brush needs at least two gradient
                    // stops; any further stops are dropped.
                    GradientStopCollection gradientStop = ((GradientBrush)backgroundBrush).GradientStops;
                    spectrumColorPickerFrom.SelectedColor = gradientStop[0].Color;
                    spectrumColorPickerTo.SelectedColor = gradientStop[1].Color;
                    GradientStartPoint = ((LinearGradientBrush)backgroundBrush).StartPoint;
                    GradientStopPoint = ((LinearGradientBrush)backgroundBrush).EndPoint;

                    // A start point of (0.5, 0) is how a vertical gradient is stored, so that case
                    // checks the vertical radio; any other start point keeps the horizontal radio.
                    if (GradientStartPoint.X == 0.5)
                    {
                        if (GradientStartPoint.Y == 0)
                        {
                            horizontalRadio.IsChecked = false;
                            verticalRadio.IsChecked = true;
                        }
                    }
                }
                else if (backgroundBrush is RadialGradientBrush && Gradient.Visibility == Visibility.Visible)
                {
                    SelectedTabIndex = 1;
                    SelectedGradient = GradientType.Radial;
                    // The radial brush's centre and radii are not read; only its first two stop
                    // colours carry over.
                    GradientStopCollection gradientStop = ((GradientBrush)backgroundBrush).GradientStops;
                    spectrumColorPickerFrom.SelectedColor = gradientStop[0].Color;
                    spectrumColorPickerTo.SelectedColor = gradientStop[1].Color;
                }
                else if (backgroundBrush is ImageBrush && Image.Visibility == Visibility.Visible)
                {
                    SelectedTabIndex = 2;
                    StretchOption = ((ImageBrush)backgroundBrush).Stretch;
                    if (((ImageBrush)backgroundBrush).ImageSource is BoardBitmapImage)
                    {
                        // A cached image is selected only if the combo box already lists media;
                        // otherwise the image tab opens with no selection.
                        if (mediaComboBox.Items.Count > 0)
                        {
                            // Setting the guid through the property also fills in the image
                            // details.
                            SelectedImageGuid = ((BoardBitmapImage)((ImageBrush)backgroundBrush).ImageSource).ImageID;
                            // The combo box is selected with the metadata entry for that guid,
                            // which the capsule's MediaMetaData must contain.
                            mediaComboBox.SelectedValue = BoardContext.Current.CurrentCapsule.MediaMetaData[SelectedImageGuid];
                        }
                    }
                    else if (((ImageBrush)backgroundBrush).ImageSource is BoardRemoteBitmapImage)
                    {
                        // The radios and ImageSource are switched before RemoteUri is assigned,
                        // because the RemoteUri setter calls GetImageInfo and that only reads the
                        // address in Remote mode.
                        radioButtonRemote.IsChecked = true;
                        radioButtonCache.IsChecked = false;
                        ImageSource = ImageSourceType.Remote;
                        RemoteUri = ((BoardRemoteBitmapImage)((ImageBrush)backgroundBrush).ImageSource).ImagePath;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds every detail text from the current source mode; callers run it after changing
        /// the guid, the address or the mode.
        /// </summary>
        private void GetImageInfo()
        {
            if (ImageSource == ImageSourceType.Cache)
            {
                // The path is set before the existence check, so it points at the cache path even
                // when the file is missing, until the else branch clears it.
                ImageSourcePath = SelectedImagePath;

                if (File.Exists(SelectedImagePath))
                {
                    CompleteFileName = BoardCapsuleManager.MediaMetaDataManager.FindFileNameFromGuid(BoardContext.Current.CurrentCapsule, SelectedImageGuid);
                    FileName = Path.GetFileNameWithoutExtension(CompleteFileName);
                    FileType = ImageFileInfo.GetFileType(CompleteFileName);

                    // The first array element is used as the width and the second as the height.
                    int[] wh = ImageFileInfo.GetFileWidthAndHeight(SelectedImagePath);
                    FileDimension = "Dimension: " + wh[0] + " x " + wh[1];

                    long size = ImageFileInfo.GetFileSize(SelectedImagePath);
                    // Sizes are shown in bytes below 1 KB, then in KB, MB or GB using 1024-based
                    // steps; for example 1536 bytes gives 1.5 KB and 5242880 bytes gives 5.00 MB,
                    // with separators taken from the current culture.
                    if (size < 1024)
                    {
                        FileSize = "Size : " + size.ToString() + " bytes";
                    }
                    else if (size < 1048576)
                    {
                        FileSize = "Size : " + ((double)size / 1024).ToString("N1") + " KB";
                    }
                    else if (size < 1073741824)
                    {
                        FileSize = "Size : " + ((double)size / 1048576).ToString("N2") + " MB";
                    }
                    else
                    {
                        FileSize = "Size : " + ((double)size / 1073741824).ToString("N2") + " GB";
                    }

                    LastModified = "Added : " + ImageFileInfo.GetLastModified(SelectedImagePath);
                }
                else
                {
                    // A guid with no cached file, such as one just deleted, clears every detail
                    // text.
                    ImageSourcePath = CompleteFileName = FileName = FileType = FileDimension = FileSize = LastModified = string.Empty;
                }
            }
            else if (ImageSource == ImageSourceType.Remote)
            {
                // For a remote address only the name and type come from the address text;
                // dimension, size and date are left empty because no file is read.
                ImageSourcePath = RemoteUri;
                CompleteFileName = Path.GetFileName(RemoteUri);
                FileName = Path.GetFileNameWithoutExtension(RemoteUri);
                FileType = ImageFileInfo.GetFileType(CompleteFileName);

                FileDimension = string.Empty;
                FileSize = string.Empty;
                LastModified = string.Empty;
            }
            else
            {
                // The Preview mode, set during deletion, clears all details so nothing refers to
                // the file about to be removed.
                ImageSourcePath = CompleteFileName = FileName = FileType = FileDimension = FileSize = LastModified = string.Empty;
            }
        }

        /// <summary>
        /// Shows only the tabs allowed by the given value and preselects the first of them; any
        /// value not listed here leaves the tab visibility and index unchanged.
        /// </summary>
        private void ActivateSelectedItems(BackgroundTabs activeTab)
        {
            if (activeTab == BackgroundTabs.SolidColor)
            {
                SelectedTabIndex = 0;
                SolidColor.Visibility = Visibility.Visible;
                Gradient.Visibility = Visibility.Collapsed;
                Image.Visibility = Visibility.Collapsed;
            }
            else if (activeTab == BackgroundTabs.Gradient)
            {
                SelectedTabIndex = 1;
                SolidColor.Visibility = Visibility.Collapsed;
                Gradient.Visibility = Visibility.Visible;
                Image.Visibility = Visibility.Collapsed;
            }
            else if (activeTab == BackgroundTabs.Image)
            {
                SelectedTabIndex = 2;
                SolidColor.Visibility = Visibility.Collapsed;
                Gradient.Visibility = Visibility.Collapsed;
                Image.Visibility = Visibility.Visible;
            }
            else if (activeTab == BackgroundTabs.All)
            {
                SelectedTabIndex = 0;
                SolidColor.Visibility = Visibility.Visible;
                Gradient.Visibility = Visibility.Visible;
                Image.Visibility = Visibility.Visible;
            }
            else if (activeTab == BackgroundTabs.AllNoImageBrush)
            {
                SelectedTabIndex = 0;
                SolidColor.Visibility = Visibility.Visible;
                Gradient.Visibility = Visibility.Visible;
                Image.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Check if the image is already in use in a print template
        /// </summary>
        /// <param name="imageGuid">Image guid</param>
        private bool IsImageUsedInAPrintTemplate(Guid imageGuid)
        {
            // Scans every cell of every print template; the break below leaves only the inner
            // loop, so the outer loop keeps going but the result stays true.
            bool isUsed = false;

            foreach (PrintTemplateData printTemplateData in BoardContext.Current.CurrentCapsule.PrintTemplateList.Values)
            {
                foreach (TemplateCellContent templateCell in printTemplateData.TemplateCells)
                {
                    if (!string.IsNullOrEmpty(templateCell.ImageBackgroundGuid))
                    {
                        // ImageBackgroundGuid holds XAML markup, and a cell counts only if that
                        // markup parses to a BoardBitmapImage.
                        Object obj = ParseBoardBitmapImage(templateCell.ImageBackgroundGuid);
                        if (obj is BoardBitmapImage)
                        {
                            if (((BoardBitmapImage)obj).ImageID == imageGuid)
                            {
                                isUsed = true;
                                break;
                            }
                        }
                    }
                }
            }

            return isUsed;
        }

        /// <summary>
        /// Reset to the original image all print templates with selected image
        /// </summary>
        /// <param name="originalGuid">Original Image guid</param>
        private void ResetPrintTemplateImage(Guid originalGuid)
        {
            // Clears the background of every cell that uses the given image, across all print
            // templates, so no template keeps pointing to media that is about to be deleted.
            foreach (PrintTemplateData printTemplateData in BoardContext.Current.CurrentCapsule.PrintTemplateList.Values)
            {
                foreach (TemplateCellContent templateCell in printTemplateData.TemplateCells)
                {
                    if (!string.IsNullOrEmpty(templateCell.ImageBackgroundGuid))
                    {
                        Object obj = ParseBoardBitmapImage(templateCell.ImageBackgroundGuid);
                        if (obj is BoardBitmapImage && ((BoardBitmapImage)obj).ImageID == originalGuid)
                        {
                            templateCell.ImageBackgroundGuid = string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Read a template cell image background, creating objects only when the markup describes a BoardBitmapImage
        /// </summary>
        /// <param name="xaml">Stored image background markup</param>
        private static BoardBitmapImage ParseBoardBitmapImage(string xaml)
        {
            // A first pass reads the markup node by node, without creating objects, using WPF's
            // schema context so element names resolve to WPF and CLR types.
            using (System.Xaml.XamlXmlReader reader = new System.Xaml.XamlXmlReader(new StringReader(xaml), System.Windows.Markup.XamlReader.GetWpfSchemaContext()))
            {
                while (reader.Read())
                {
                    // Any object node whose type cannot be resolved, or is anything other than
                    // BoardBitmapImage, rejects the whole markup, so nested or extra objects of
                    // other types also give null.
                    if (reader.NodeType == System.Xaml.XamlNodeType.StartObject &&
                        (reader.Type == null || reader.Type.UnderlyingType != typeof(BoardBitmapImage)))
                    {
                        return null;
                    }
                }
            }

            // Only markup whose every object is a BoardBitmapImage reaches the full parse that
            // builds objects.
            return System.Windows.Markup.XamlReader.Parse(xaml) as BoardBitmapImage;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Swaps the start and end colours through a temporary, so the gradient direction flips
        /// while both colours are kept.
        /// </summary>
        private void InvertGradient_Checked(object sender, RoutedEventArgs e)
        {
            Color temp = spectrumColorPickerTo.SelectedColor;
            spectrumColorPickerTo.SelectedColor = spectrumColorPickerFrom.SelectedColor;
            spectrumColorPickerFrom.SelectedColor = temp;
        }

        /// <summary>
        /// Matches the radio by the Name given in markup; a horizontal gradient runs left to right
        /// across the middle and a vertical one runs top to bottom.
        /// </summary>
        private void RadioOrientation_Checked(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                RadioButton radioButton = (RadioButton)sender;
                if (radioButton.Name == "horizontalRadio")
                {
                    GradientStartPoint = new Point(0, 0.5);
                    GradientStopPoint = new Point(1, 0.5);
                }
                else if (radioButton.Name == "verticalRadio")
                {
                    GradientStartPoint = new Point(0.5, 0);
                    GradientStopPoint = new Point(0.5, 1);
                }
            }
        }

        /// <summary>
        /// Radial gradients don't use the start and end points, so the orientation radios are
        /// disabled while radial is selected.
        /// </summary>
        private void GradientRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                RadioButton radioButton = (RadioButton)sender;
                if (radioButton.Name == "linearRadio")
                {
                    SelectedGradient = GradientType.Linear;
                    linearSample.Visibility = Visibility.Visible;
                    radialSample.Visibility = Visibility.Hidden;
                    horizontalRadio.IsEnabled = true;
                    verticalRadio.IsEnabled = true;
                }
                else if (radioButton.Name == "radialRadio")
                {
                    SelectedGradient = GradientType.Radial;
                    linearSample.Visibility = Visibility.Hidden;
                    radialSample.Visibility = Visibility.Visible;
                    horizontalRadio.IsEnabled = false;
                    verticalRadio.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Only the mode changes here; the detail texts are rebuilt the next time the guid, address
        /// or selection changes.
        /// </summary>
        private void SourceRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                RadioButton radioButton = (RadioButton)sender;
                if (radioButton.Name == "radioButtonCache")
                {
                    ImageSource = ImageSourceType.Cache;
                }
                else if (radioButton.Name == "radioButtonRemote")
                {
                    ImageSource = ImageSourceType.Remote;
                }
            }
        }

        /// <summary>
        /// Shared by the colour pickers; it changes the picked colour's alpha and resets the
        /// gradient points.
        /// </summary>
        private void spectrumColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            SpectrumColorPicker spectrum = (SpectrumColorPicker)sender;
            Color newSelectedColor = spectrum.SelectedColor;

            // Color and SolidColorBrush both give the same ARGB string, so this detects a picker
            // that was holding the transparent colour; the next colour picked is then made fully
            // opaque, so the user doesn't get another invisible colour.
            if (e.OldValue.ToString() == Brushes.Transparent.ToString())
            {
                newSelectedColor.A = 255;
            }

            spectrum.SelectedColor = newSelectedColor;

            // horizontalRadio can still be null if this fires while the markup is loading.
            if (horizontalRadio != null)
            {
                // Any colour change resets the linear points to the horizontal or vertical pair,
                // so diagonal points read from a starting brush are replaced here.
                if (horizontalRadio.IsChecked == true)
                {
                    GradientStartPoint = new Point(0, 0.5);
                    GradientStopPoint = new Point(1, 0.5);
                }
                else
                {
                    GradientStartPoint = new Point(0.5, 0);
                    GradientStopPoint = new Point(0.5, 1);
                }
            }

            // The opacity properties compute from the pickers' alpha, so they are notified after
            // every colour change to keep the percentage bindings current.
            NotifyPropertyChanged("SolidOpacity");
            NotifyPropertyChanged("GradientToOpacity");
            NotifyPropertyChanged("GradientFromOpacity");
        }

        private void mediaComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (mediaComboBox.SelectedItem != null)
            {
                // Items are matched to media by their display string, which is the file name; the
                // field is set directly, so no property notification is raised here.
                m_selectedImageGuid = BoardCapsuleManager.MediaMetaDataManager.FindGuidFromFileName(BoardContext.Current.CurrentCapsule, mediaComboBox.SelectedItem.ToString());
            }

            try
            {
                // The image is copied into the temporary cache before its details are read; if
                // loading fails the details are cleared, and any exception is swallowed, leaving
                // the texts as they were.
                if (BoardBitmapImage.LoadImageToCache(m_selectedImageGuid))
                {
                    GetImageInfo();
                }
                else
                {
                    ImageSourcePath = CompleteFileName = FileName = FileType = FileDimension = FileSize = LastModified = string.Empty;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each stretch radio's Name equals a Stretch member's name; a radio with any other name
        /// leaves StretchOption unchanged.
        /// </summary>
        private void StretchOption_Click(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;

            if (radioButton.Name == Stretch.Fill.ToString())
            {
                StretchOption = Stretch.Fill;
            }

            if (radioButton.Name == Stretch.None.ToString())
            {
                StretchOption = Stretch.None;
            }

            if (radioButton.Name == Stretch.Uniform.ToString())
            {
                StretchOption = Stretch.Uniform;
            }

            if (radioButton.Name == Stretch.UniformToFill.ToString())
            {
                StretchOption = Stretch.UniformToFill;
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus to OK first lets any input that updates its binding on losing focus
            // commit its value before the state below is read.
            Keyboard.Focus(OkButton);

            if (SelectedTabIndex == 0)
            {
                // Tab 0 returns the solid picker's brush, which includes its alpha.
                TempProperties = SpectrumSolidColorPicker.SelectedColorBrush;
            }
            else if (SelectedTabIndex == 1)
            {
                // Both gradient kinds get the start colour at offset 0 and the end colour at
                // offset 1; only the linear brush receives the start and end points, and an
                // unrecognised gradient type leaves gb, and so TempProperties, null.
                GradientBrush gb = null;
                if (SelectedGradient == GradientType.Linear)
                {
                    gb = new LinearGradientBrush();
                    // The colours are wrapped in brushes and read back only to supply the gradient
                    // stops.
                    SolidColorBrush from = new SolidColorBrush(spectrumColorPickerFrom.SelectedColor);
                    SolidColorBrush to = new SolidColorBrush(spectrumColorPickerTo.SelectedColor);
                    ((LinearGradientBrush)gb).StartPoint = GradientStartPoint;
                    ((LinearGradientBrush)gb).EndPoint = GradientStopPoint;
                    gb.GradientStops.Add(new GradientStop(from.Color, 0.0));
                    gb.GradientStops.Add(new GradientStop(to.Color, 1.0));
                }
                else if (SelectedGradient == GradientType.Radial)
                {
                    gb = new RadialGradientBrush();
                    SolidColorBrush from = new SolidColorBrush(spectrumColorPickerFrom.SelectedColor);
                    SolidColorBrush to = new SolidColorBrush(spectrumColorPickerTo.SelectedColor);
                    gb.GradientStops.Add(new GradientStop(from.Color, 0.0));
                    gb.GradientStops.Add(new GradientStop(to.Color, 1.0));
                }
                TempProperties = gb;
            }
            else if (SelectedTabIndex == 2)
            {
                ImageBrush tempBrush = new ImageBrush();
                // A remote mode with an empty address, or cache mode with nothing selected, still
                // returns an ImageBrush, but one with no image source.
                if (ImageSource == ImageSourceType.Remote && !string.IsNullOrEmpty(RemoteUri))
                {
                    tempBrush.ImageSource = new BoardRemoteBitmapImage(RemoteUri);
                }

                if (ImageSource == ImageSourceType.Cache)
                {
                    object item = mediaComboBox.SelectedItem;
                    if (item != null)
                    {
                        // The brush refers to the media by guid rather than by file path.
                        tempBrush.ImageSource = new BoardBitmapImage(SelectedImageGuid);
                    }
                }
                // The stretch mode is applied whichever source was used.
                tempBrush.Stretch = StretchOption;
                TempProperties = tempBrush;
            }
        }

        private void resetButton_Click(object sender, RoutedEventArgs e)
        {
            // Reloading with null puts the default colours back in the pickers but keeps the
            // current tab, stretch mode and image selection.
            m_BackgroundBrush = null;
            InitializeDialog(m_BackgroundBrush);
        }

        private void transparentButton_Click(object sender, RoutedEventArgs e)
        {
            // Reloads the dialog with the transparent brush, which the solid colour branch of
            // InitializeDialog loads when that tab is visible.
            m_BackgroundBrush = Brushes.Transparent;
            InitializeDialog(m_BackgroundBrush);
        }

        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the guid from the last added file is kept, so when several files are chosen,
            // that last one is the file selected afterwards.
            Guid newFileGuid = Guid.Empty;
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            // The same image filter is used by browseButton_Click.
            ofd.Filter = Localize.Me("Media files") + " (*.bmp, *.dib, *.jpg, *.jpeg, *.gif, *.png) | *.bmp; *.dib; *.jpg; *.jpeg; *.gif; *.png";
            ofd.Multiselect = true;

            var result = ofd.ShowDialog();
            if (result == true)
            {
                foreach (String file in ofd.FileNames)
                {
                    newFileGuid = BoardCapsuleManager.CapsuleManager.AddMedia(BoardContext.Current.CurrentCapsule, file);
                }
            }

            // The combo box is refreshed and the list property re-announced so the new media
            // appear before one of them is selected.
            mediaComboBox.Items.Refresh();
            NotifyPropertyChanged("CapsuleMediaFiles");

            // The selection happens only if the capsule's metadata holds the kept guid; setting it
            // fires the selection handler, which caches the file and fills the details.
            if (BoardContext.Current.CurrentCapsule.MediaMetaData.Contains(newFileGuid))
            {
                mediaComboBox.SelectedValue = BoardContext.Current.CurrentCapsule.MediaMetaData[newFileGuid];
            }
        }

        private void exportButton_Click(object sender, RoutedEventArgs e)
        {
            object item = mediaComboBox.SelectedItem;
            if (item != null)
            {
                string itemName = item.ToString();

                // Every metadata entry whose file name matches the selected item opens its own
                // save dialog.
                foreach (Guid k in BoardContext.Current.CurrentCapsule.MediaMetaData.Keys)
                {
                    MediaMetaData value = BoardContext.Current.CurrentCapsule.MediaMetaData[k];

                    if (value.FileName == itemName)
                    {
                        Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                        sfd.FileName = itemName;
                        sfd.Filter = Localize.Me("All Files") + " (*.*) | *.*";
                        if (sfd.ShowDialog().GetValueOrDefault())
                        {
                            try
                            {
                                //Loading image to cache
                                if (BoardBitmapImage.LoadImageToCache(k))
                                {
                                    string cachedFileName = BoardCapsuleManager.BoardCapsuleManager.TMP_MEDIA_DIRECTORY + k;

                                    // An existing file at the chosen path is overwritten.
                                    System.IO.File.Copy(cachedFileName, sfd.FileName, true);
                                }
                            }
                            catch
                            {
                                // do nothing;
                            }
                            WorkspaceCommands.ShowNotification.Execute(new Notification("Export completed."), BoardContext.Current.MainWindow);
                        }
                    }
                }
            }
        }

        private void exportAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Exports every capsule media file into one chosen folder under its stored file name,
            // overwriting files already there.
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.ShowNewFolderButton = true;

            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (Guid k in BoardContext.Current.CurrentCapsule.MediaMetaData.Keys)
                {
                    MediaMetaData value = BoardContext.Current.CurrentCapsule.MediaMetaData[k];

                    // Each file is exported in its own try block, so one failure skips only that
                    // file and the rest still export.
                    try
                    {
                        //Loading image to cache
                        if (BoardBitmapImage.LoadImageToCache(k))
                        {
                            string cachedFileName = BoardCapsuleManager.BoardCapsuleManager.TMP_MEDIA_DIRECTORY + k;
                            // Two entries with the same file name end up as one file, with the
                            // later copy replacing the earlier one.
                            System.IO.File.Copy(cachedFileName, System.IO.Path.Combine(fbd.SelectedPath, value.FileName), true);
                        }
                    }
                    catch
                    {
                        // do nothing;
                    }
                }

                WorkspaceCommands.ShowNotification.Execute(new Notification("Export completed."), BoardContext.Current.MainWindow);
            }
        }

        /// <summary>
        /// Deletes the selected media after confirmation, clearing print template cells that use it
        /// when the user agrees, then reselects the first remaining item.
        /// </summary>
        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            object item = mediaComboBox.SelectedItem;
            if (item != null)
            {
                string itemName = item.ToString();

                foreach (Guid k in BoardContext.Current.CurrentCapsule.MediaMetaData.Keys)
                {
                    MediaMetaData value = BoardContext.Current.CurrentCapsule.MediaMetaData[k];

                    if (value.FileName == itemName)
                    {
                        // Setting the guid through the property refreshes the details for the item
                        // being deleted before the user is asked.
                        SelectedImageGuid = k;

                        if (MessageBox.Show(string.Format(Localize.Me("Do you want to delete '{0}'?"), itemName), string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                        {
                            if (IsImageUsedInAPrintTemplate(SelectedImageGuid))
                            {
                                if (MessageBox.Show("The image is currently used in a Print Template.\r\nDo you want to continue?", string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                {
                                    // Declining here leaves the handler completely, skipping the
                                    // refreshes at the end.
                                    return;
                                }
                                else
                                {
                                    ResetPrintTemplateImage(SelectedImageGuid);
                                }
                            }

                            try
                            {
                                // Switching to Preview and rebuilding the details clears
                                // ImageSourcePath, so the preview no longer points at the cached
                                // file before it is deleted.
                                ImageSource = ImageSourceType.Preview;
                                GetImageInfo();
                                BoardCapsuleManager.CapsuleManager.DeleteMedia(BoardContext.Current.CurrentCapsule, k);
                                // The temporary cached copy is removed separately from the capsule
                                // entry; File.Delete does not fail when the file is already
                                // absent.
                                System.IO.File.Delete(SelectedImagePath);
                                // The key collection being enumerated is changed here, which is
                                // why the loop breaks right after this block instead of moving to
                                // the next key.
                                BoardContext.Current.CurrentCapsule.MediaMetaData.Remove(k);
                                NotifyPropertyChanged("CapsuleMediaFiles");
                            }
                            catch
                            {
                                MessageBox.Show(string.Format(Localize.Me("An error occurred deleting the file '{0}'."), itemName), Localize.Me("Error"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning, false);
                            }
                            finally
                            {
                                mediaComboBox.Items.Refresh();

                                if (mediaComboBox.Items.Count > 0)
                                {
                                    // Selecting the first remaining item fires the selection
                                    // handler, which updates the guid and caches that image.
                                    mediaComboBox.SelectedItem = mediaComboBox.Items[0];
                                }

                                // Going back to Cache mode rebuilds the details; if nothing was
                                // reselected the guid still names the deleted file, which no
                                // longer exists, so the details are cleared.
                                ImageSource = ImageSourceType.Cache;
                                GetImageInfo();
                            }
                            break;
                        }
                    }
                }

                // With no media left, the details are cleared explicitly whatever the loop did.
                if (BoardContext.Current.CurrentCapsule.MediaMetaData.Count == 0)
                {
                    ImageSourcePath = CompleteFileName = FileName = FileType = FileDimension = FileSize = LastModified = string.Empty;
                }

                mediaComboBox.Items.Refresh();
                NotifyPropertyChanged("CapsuleMediaFiles");
            }
        }

        /// <summary>
        /// Only warns when no address is set; a valid address has already been checked and
        /// described by the RemoteUri setter.
        /// </summary>
        private void loadButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(RemoteUri))
            {
                MessageBox.Show("Please insert an address.", "Address not found", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = Localize.Me("Media files") + " (*.bmp, *.dib, *.jpg, *.jpeg, *.gif, *.png) | *.bmp; *.dib; *.jpg; *.jpeg; *.gif; *.png";
            ofd.Multiselect = false;

            var result = ofd.ShowDialog();
            if (result == true)
            {
                // A chosen local file is passed through the RemoteUri setter as an absolute path,
                // so it is handled the same way as a remote address.
                RemoteUri = ofd.FileName;
            }
        }

        /// <summary>
        /// Clicking either colour border checks its own radio and unchecks the other, so the from
        /// and to radios act as one exclusive pair.
        /// </summary>
        private void BorderFrom_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            radFrom.IsChecked = true;
            radTo.IsChecked = false;
        }

        private void BorderTo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            radTo.IsChecked = true;
            radFrom.IsChecked = false;
        }
        #endregion
    }
}

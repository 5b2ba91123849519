/*
 * Builds the "share by email" panel: the chosen ShareType picks a set of title, icon, OK-button
 * text and attachment writer from a table, and the file extension is fixed at the same time. When
 * OK runs, ComposeEmail first writes the attachment into a temp folder and then opens a MAPI mail
 * window with that file attached. A snapshot renders the screen's page designer container to PNG
 * at the DPI picked in the combo box. A file share writes the current capsule, host and screen,
 * plus the encoded filters when asked, as XML. TempFilePath joins the text box name and the
 * extension, so both writers and the mailer agree on one path.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using BoardBaseClasses;
using BoardClientLibrary.Utilities;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.Command;
using System.IO;
using System.Windows.Controls;

namespace EvvaRex
{
    public partial class ShareDialog : BoardBindableUserControl, IDisposable
    {
        /// <summary>
        /// Per-share-type settings for the dialog; GenerateAttachment is bound to an instance
        /// method of this dialog, so the table is built per instance.
        /// </summary>
        internal class SharingTypeInfos
        {
            public string Title { get; set; }
            public string IconPath { get; set; }
            public string OkButtonText { get; set; }
            public Action GenerateAttachment { get; set; }
        }

        /// <summary>
        /// Filled by InitDictionary with one entry for each of the three share types handled here.
        /// </summary>
        private Dictionary<ShareType, SharingTypeInfos> _shareTypeInfosDictionary;

        private readonly string _defaultTitle = Localize.Me("Share");
        private readonly string _defaultOkButtonText = Localize.Me("Send");
        private const string DefaultAttachmentFilename = "BoardAttachment";
        private const string DefaultIconPath = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/64/Photo.png";
        public Button OkButton { get { return OkButtonInternal; } }
        public string OkButtonText { get; private set; }
        public RelayCommand OkButtonClickedCommand { get; set; }
        public Button CancelButton { get { return CancelButtonInternal; } }

        public Action GenerateAttachment { get; set; }
        public string FancyTitle { get; private set; }
        public string IconPath { get; private set; }
        public string AttachmentFilename { get; set; }

        private readonly Screen _screen;

        private readonly ShareType _shareType;
        private readonly string _extension;

        /// <summary>
        /// Full path of the attachment, rebuilt on each read from the text box; e.g. text "Q3" for
        /// a non-mobile file share gives "&lt;temp&gt;/Board/Q3.board", and empty text gives
        /// "&lt;temp&gt;/Board/BoardAttachment.board". It reads AttachmentTextBox, so it only works
        /// after InitializeComponent.
        /// </summary>
        private string TempFilePath
        {
            get
            {
                return string.IsNullOrEmpty(AttachmentTextBox.Text)
                           ? Path.Combine(BasePath, DefaultAttachmentFilename + _extension)
                           : Path.Combine(BasePath, AttachmentTextBox.Text + _extension);
            }
        }

        /// <summary>
        /// Folder "Board" under the user's temp path; TakeScreenshot creates it before writing.
        /// </summary>
        private static string BasePath { get { return Path.Combine(Path.GetTempPath(), "Board"); } }


        public ShareDialog(Screen currentScreen, ShareType shareType)
        {
            // Must run before the lookup below, which reads the table; a share type with no entry
            // makes that lookup throw.
            InitDictionary();

            // initialize data fields
            _screen = currentScreen;

            _shareType = shareType;
            // Snapshots are always ".png"; file shares take ".boardmobile" or ".board" from
            // whether the current capsule is mobile, read once here.
            _extension = shareType == ShareType.Snapshot?
                ".png" :( BoardContext.Current.CurrentCapsule.IsMobile?".boardmobile" : ".board"); 
            var infos = _shareTypeInfosDictionary[shareType];

            // These values are set before InitializeComponent, so they are already in place when
            // the markup loads.
            FancyTitle = GetTitle(infos);
            IconPath = GetIconPath(infos);
            OkButtonText = GetOkButtonText(infos);
            // An empty action stands in for a missing writer, so ComposeEmail can call it without
            // a null check.
            GenerateAttachment = infos.GenerateAttachment ?? (() => { });

            // The OK command runs the whole write-then-mail sequence.
            OkButtonClickedCommand = new RelayCommand(ComposeEmail);

            // initialize component
            InitializeComponent();
        }

        private void InitDictionary()
        {
            _shareTypeInfosDictionary = new Dictionary<ShareType, SharingTypeInfos>()
            {
                {
                    ShareType.Snapshot, new SharingTypeInfos()
                    {
                        Title = Localize.Me("Send a snapshot via email"),
                        IconPath = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/Share-screenshot32.png",
                        OkButtonText = Localize.Me("Send snapshot"),
                        GenerateAttachment = TakeScreenshot
                    }
                },

                {
                    ShareType.FileWithoutFilters, new SharingTypeInfos()
                    { 
                        Title = Localize.Me("Send a file without filters via email"),
                        IconPath = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/Share-file32.png",
                        OkButtonText = Localize.Me("Send file"),
                        GenerateAttachment = WriteFileWithoutFilters
                    }
                },

                {
                    ShareType.FileWithFilters, new SharingTypeInfos()
                                                   {
                                                       Title = Localize.Me("Send a file with filters via email"),
                                                       IconPath = "pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/Share-file-filters32.png",
                                                       OkButtonText = Localize.Me("Send file and filters"),
                                                       GenerateAttachment = WriteFileWithFilters
                }}
            };
        }

        /// <summary>
        /// Ky funksion e mer screenshot-in e ekranit ne formen qe ndodhet ne momentin e thirrjes dhe me preferencat qe jep perdoruesi
        /// Ruan ne /tmp/Board/BoardAttachment.png
        /// </summary>
        private void TakeScreenshot()
        {
            // Captures the parent of the page designer, not the designer itself.
            var elementToSnapshot = (FrameworkElement)((FrameworkElement)_screen.PageDesigner).Parent;
            // Takes the larger of rendered and declared size, so either one being set is enough
            // for a usable size.
            var height = Math.Max((int)elementToSnapshot.ActualHeight, (int)elementToSnapshot.Height);
            var width = Math.Max((int)elementToSnapshot.ActualWidth, (int)elementToSnapshot.Width);

            // The combo box lists SelectableDpis; with no selection, 96 is used for both axes.
            var dpi = DpisComboBox.SelectedItem as double?;
            var bitmapSnapshot = Utils.GetBitmapImageSnapshot(
                elementToSnapshot,
                width,
                height,
                dpiX: dpi ?? 96,
                dpiY: dpi ?? 96);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapSnapshot));

            // Creates the temp folder when it is missing; File.Create then replaces any earlier
            // file at the same path.
            Directory.CreateDirectory(BasePath);
            using (Stream stream = File.Create(TempFilePath))
                encoder.Save(stream);
        }


        private void WriteFileWithoutFilters()
        {
            WriteFile();
        }

        private void WriteFileWithFilters()
        {
            WriteFile(_screen.Filters);
        }

        /// <summary>
        /// Ky funksion e ruan file-in ne /tmp/Board/BoardAttachment.board
        /// </summary>
        private void WriteFile(ClientFilters filters = null)
        {
            // The selection is null when no filters are passed, which is the case for the "without
            // filters" share.
            var activationParams = new BoardActivationParams
            {
                Capsule = BoardContext.Current.CurrentCapsule.Path,
                Selection = filters != null ? filters.EncodeFilters() : null,
                Host = HostString,
                Screen = _screen.ScreenName
            };

            SerializationHelper.SerializeToXmlFile(activationParams, TempFilePath, true);
        }

        private static string HostString
        {
            // Host and base port joined as "host:port", e.g. "srv01:9700".
            get { return BoardContext.Current.SelectedHost.Host + ":" + BoardContext.Current.SelectedHost.BasePort; }
        }

        private void ComposeEmail()
        {
            // The attachment must exist on disk before MAPI attaches it, so it is written first,
            // to the same TempFilePath read on the next lines.
            GenerateAttachment();

            var mapi = new MAPI();
            mapi.AddAttachment(TempFilePath);
            mapi.SendMailPopup("Shared BOARD Screen", "I want to share this BOARD Screen with you. Click on the attached file below to see it.");
        }

        /// <summary>
        /// Falls back to the localized default when the entry is null or its title is empty.
        /// </summary>
        private string GetTitle(SharingTypeInfos infos)
        {
            return infos == null || string.IsNullOrEmpty(infos.Title) 
                ? _defaultTitle 
                : infos.Title;
        }

        /// <summary>
        /// Falls back only for a null entry; an entry's empty icon path is returned as is.
        /// </summary>
        private static string GetIconPath(SharingTypeInfos infos)
        {
            return infos == null 
                ? DefaultIconPath 
                : infos.IconPath;
        }

        private string GetOkButtonText(SharingTypeInfos infos)
        {
            return infos == null || string.IsNullOrEmpty(infos.OkButtonText) 
                ? _defaultOkButtonText 
                : infos.OkButtonText;
        }

        /// <summary>
        /// A new list of 96, 200 and 300 DPI is built on every read.
        /// </summary>
        public List<double> SelectableDpis
        {
            get { return new List<double> { 96, 200, 300 }; }
        }

        /// <summary>
        /// The DPI choice is shown only for snapshots, since only TakeScreenshot reads it.
        /// </summary>
        public Visibility SelectableDpisVisibility
        {
            get
            {
                return _shareType == ShareType.Snapshot ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void Dispose()
        {
        }
    }
}

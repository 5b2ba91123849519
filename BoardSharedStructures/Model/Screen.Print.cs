// Printing and exporting a screen: the screen's print settings, the capsule's print templates and the
// printer settings kept with them.
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using BoardUtilities;

namespace BoardSharedStructures
{
    /// <summary>Where a screen goes: printers (WPF, Infragistics, DirectWPF, one element) or a file.</summary>
    public enum PrintType
    {
        WPF,
        Infragistics,
        DirectWPF,
        FrameworkElement,
        Word,
        PPT,
        RTF,
        XPS,
        PDF,
        Excel,
        TemplatePPT,
        // The configuration dialog and the procedure actions name the same targets so.
        PrintDialog = WPF,
        DOC = Word,
        PowerPoint = PPT
    }

    /// <summary>The six cells of a print template.</summary>
    public enum TemplateCellPositionEnum
    {
        HeaderLeft,
        HeaderCenter,
        HeaderRight,
        FooterLeft,
        FooterCenter,
        FooterRight
    }

    public partial class Screen
    {
        /// <summary>The name the export dialogs offer for the files.</summary>
        public string FileName { get; set; }
        public string SaveXPSFilePath { get; set; }
        public string SavePDFFilePath { get; set; }
        public string SaveDocFilePath { get; set; }
        public string SaveRTFFilePath { get; set; }
        public string SavePPTFilePath { get; set; }
        public string SaveTemplateDocFilePath { get; set; }
        public string SaveTemplatePPTFilePath { get; set; }

        /// <summary>The resolution the exported pages are drawn at.</summary>
        public double DPIResolution { get; set; } = 600;

        /// <summary>The page margins (device-independent pixels); empty for the defaults of the orientation.</summary>
        public string MarginLeftStr { get; set; }
        public string MarginTopStr { get; set; }
        public string MarginRightStr { get; set; }
        public string MarginBottomStr { get; set; }

        public bool IsLandscapeDocument { get; set; }
        public bool IsPortraitDocument { get; set; }

        /// <summary>Whether the pages carry the capsule's print template (header and footer).</summary>
        public bool PrintAnnotations { get; set; } = true;

        /// <summary>Whether each element is scaled to the page; otherwise it prints at its size, shrunk only when larger.</summary>
        public bool FitDataViewToPage { get; set; }

        /// <summary>Whether a page with the capsule and screen names comes first.</summary>
        public bool PrintCoverPage { get; set; }

        /// <summary>Whether the Word document is printed once written.</summary>
        public bool AutoPrintDocFile { get; set; }

        public Guid SelectedPager { get; set; }

        /// <summary>The printer of the screen; null for the client's.</summary>
        public BoardPrintJobSettings PrintSettings { get; set; }

        /// <summary>Keeps each margin that is a number of at least 0, and empties the others (their default).</summary>
        public void SetScreenPrintingMargin(string left, string top, string right, string bottom)
        {
            MarginLeftStr = Margin(left);
            MarginTopStr = Margin(top);
            MarginRightStr = Margin(right);
            MarginBottomStr = Margin(bottom);
        }

        private static string Margin(string value)
        {
            double number;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out number) && number >= 0 ? number.ToString(CultureInfo.CurrentCulture) : string.Empty;
        }

        /// <summary>The control of the open screen with that ID; null when the screen is not open or has none.</summary>
        public IBoardToolboxControl GetElementFromID(Guid id, bool onlyOpenScreen)
        {
            if (PageDesigner == null)
                return null;
            return PageDesigner.AllChildren.FirstOrDefault(c => c.ID == id);
        }

        /// <summary>
        /// Brings the print lists up to the controls of the open screen: a new control is printed (it joins
        /// the end of PrintList), a removed one leaves the lists; the order of the others stays.
        /// </summary>
        public void UpdatePrintLists()
        {
            if (PageDesigner == null)
                return;
            var ids = PageDesigner.AllChildren.Select(c => c.ID).ToList();
            foreach (var list in new[] { PrintList, NotToPrintList })
                foreach (var id in list.Cast<Guid>().Where(id => !ids.Contains(id)).ToList())
                    list.Remove(id);
            foreach (var id in ids.Where(id => !PrintList.Contains(id) && !NotToPrintList.Contains(id)))
                PrintList.Add(id);
        }
    }

    public partial class Capsule
    {
        /// <summary>The print template the capsule's pages carry; Guid.Empty for none.</summary>
        public Guid SelectedPrintTemplate { get; set; }

        /// <summary>Whether the capsule is made for the mobile client.</summary>
        public bool IsMobile { get; set; }
    }

    public partial class PrintTemplateData
    {
        public TemplatePageContent TemplatePage { get; set; } = new TemplatePageContent();
    }

    /// <summary>The page of a print template: its background.</summary>
    [Serializable]
    public class TemplatePageContent
    {
        /// <summary>The page's background brush (Utils.ConvertBrushToString).</summary>
        public string PageBackgroundString { get; set; }

        public string ImageBackgroundGuid { get; set; }
    }

    /// <summary>
    /// A cell of a print template: its text (with placeholders such as @Screen or @PageNumber), its image
    /// and its format. The format is kept as text and numbers, written as the attributes of the cell's
    /// element, so the capsule file is read and written without the window types of the properties.
    /// </summary>
    public partial class TemplateCellContent : IXmlSerializable
    {
        private string _text;
        private double _fontSize = 12;
        private string _fontFamily = "Arial";
        private int _fontWeight = 400;
        private string _fontStyle = "Normal";
        private string _foreground, _background, _borderBrush, _thickness = "0";
        private int _horizontalAlign, _verticalAlign = 1;

        [NonSerialized]
        private Delegate _contentChanged;

        /// <summary>Raised when any part of the cell changes.</summary>
        public event RoutedEventHandler ContentChanged
        {
            add { _contentChanged = Delegate.Combine(_contentChanged, value); }
            remove { _contentChanged = Delegate.Remove(_contentChanged, value); }
        }

        public TemplateCellPositionEnum TemplateCellPosition { get; set; }

        public string CellTextContent { get { return _text; } set { _text = value; Changed(); } }
        public double CellFontSize { get { return _fontSize; } set { _fontSize = value; Changed(); } }
        public string CellFontFamilyName { get { return _fontFamily; } set { _fontFamily = value; Changed(); } }
        public string CellForegroundString { get { return _foreground; } set { _foreground = value; Changed(); } }
        public string CellBackgroundString { get { return _background; } set { _background = value; Changed(); } }
        public string CellBorderBrushString { get { return _borderBrush; } set { _borderBrush = value; Changed(); } }

        public FontWeight CellFontWeight
        {
            get { return FontWeight.FromOpenTypeWeight(_fontWeight); }
            set { _fontWeight = value.ToOpenTypeWeight(); Changed(); }
        }

        public FontStyle CellFontStyle
        {
            get { return (FontStyle)new FontStyleConverter().ConvertFromInvariantString(_fontStyle); }
            set { _fontStyle = new FontStyleConverter().ConvertToInvariantString(value); Changed(); }
        }

        public Thickness CellThickness
        {
            get { return (Thickness)new ThicknessConverter().ConvertFromInvariantString(_thickness); }
            set { _thickness = new ThicknessConverter().ConvertToInvariantString(value); Changed(); }
        }

        public HorizontalAlignment CellHorizontalAlign
        {
            get { return (HorizontalAlignment)_horizontalAlign; }
            set { _horizontalAlign = (int)value; Changed(); }
        }

        public VerticalAlignment CellVerticalAlign
        {
            get { return (VerticalAlignment)_verticalAlign; }
            set { _verticalAlign = (int)value; Changed(); }
        }

        /// <summary>Arial 12, black on transparent, no border, left and centred; the text and image stay.</summary>
        public void ResetCellToDefaultFormattings()
        {
            _fontSize = 12;
            _fontFamily = "Arial";
            _fontWeight = 400;
            _fontStyle = "Normal";
            _foreground = "#FF000000";
            _background = "#00FFFFFF";
            _borderBrush = "#FF000000";
            _thickness = "0";
            _horizontalAlign = 0;
            _verticalAlign = 1;
            Changed();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            var values = new object[] { TemplateCellPosition, ImageBackgroundGuid, _text, _fontSize, _fontFamily, _fontWeight, _fontStyle, _foreground, _background, _borderBrush, _thickness, _horizontalAlign, _verticalAlign };
            for (int i = 0; i < values.Length; i++)
                if (values[i] != null)
                    writer.WriteAttributeString(XmlNames[i], Convert.ToString(values[i], CultureInfo.InvariantCulture));
        }

        public void ReadXml(XmlReader reader)
        {
            Func<int, string> value = i => reader.GetAttribute(XmlNames[i]);
            TemplateCellPosition = (TemplateCellPositionEnum)Enum.Parse(typeof(TemplateCellPositionEnum), value(0));
            ImageBackgroundGuid = value(1);
            _text = value(2);
            _fontSize = double.Parse(value(3), CultureInfo.InvariantCulture);
            _fontFamily = value(4);
            _fontWeight = int.Parse(value(5), CultureInfo.InvariantCulture);
            _fontStyle = value(6);
            _foreground = value(7);
            _background = value(8);
            _borderBrush = value(9);
            _thickness = value(10);
            _horizontalAlign = int.Parse(value(11), CultureInfo.InvariantCulture);
            _verticalAlign = int.Parse(value(12), CultureInfo.InvariantCulture);
            reader.Skip();
        }

        private static readonly string[] XmlNames = { "Position", "Image", "Text", "FontSize", "FontFamily", "FontWeight", "FontStyle", "Foreground", "Background", "BorderBrush", "Thickness", "HorizontalAlign", "VerticalAlign" };

        private void Changed()
        {
            if (_contentChanged != null)
                RaiseContentChanged();
        }

        private void RaiseContentChanged()
        {
            _contentChanged.DynamicInvoke(this, new RoutedEventArgs());
        }
    }

    /// <summary>The printer and page set-up chosen for printing.</summary>
    [Serializable]
    public class BoardPrintJobSettings
    {
        public BoardPrinterSettings PrinterSettings { get; set; } = new BoardPrinterSettings();
    }

    /// <summary>A printer and its print ticket.</summary>
    [Serializable]
    public class BoardPrinterSettings
    {
        /// <summary>The print ticket's XML, Base64.</summary>
        public string XMLPrintTicket { get; set; }
        public string PrinterName { get; set; }
        public string PrintServerName { get; set; }
    }

    public partial class ClientFilters
    {
        /// <summary>The selections as text (their XML, Base64), as a link to a screen carries them.</summary>
        public string EncodeFilters()
        {
            using (var stream = new System.IO.MemoryStream())
            {
                new DataContractSerializer(typeof(ClientFilters)).WriteObject(stream, this);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }

    /// <summary>What a link file (.board, .boardmobile) opens: a screen of a capsule on a host, with its selection.</summary>
    [Serializable]
    public class BoardActivationParams
    {
        public string Capsule { get; set; }
        public string Host { get; set; }
        public string Screen { get; set; }

        /// <summary>ClientFilters.EncodeFilters of the selection; null for none.</summary>
        public string Selection { get; set; }
    }

}



namespace BoardUtilities
{
    /// <summary>A control that is never printed.</summary>
    public interface INotPrintable
    {
    }

    public static partial class SerializationHelper
    {
        /// <summary>Writes the value as XML to the file, first making its folder when asked.</summary>
        public static void SerializeToXmlFile<T>(T value, string path, bool createDirectory)
        {
            if (createDirectory)
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, SerializeToXmlString(value), Encoding.UTF8);
        }
    }

    public static partial class Utils
    {
        // Properties, not fields: Utils loads where no window library is.
        public static Thickness DefaultPrintMarginsPortrait { get { return new Thickness(48); } }
        public static Thickness DefaultPrintMarginsLandscape { get { return new Thickness(40); } }

        /// <summary>A solid brush as its colour (#AARRGGBB), any other as its XAML.</summary>
        public static string ConvertBrushToString(Brush brush)
        {
            return brush is SolidColorBrush ? brush.ToString(CultureInfo.InvariantCulture) : System.Windows.Markup.XamlWriter.Save(brush);
        }

        /// <summary>The brush of ConvertBrushToString's text; null for none.</summary>
        public static Brush ConvertStringToBrush(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            return text.StartsWith("<") ? (Brush)System.Windows.Markup.XamlReader.Parse(text) : (Brush)new BrushConverter().ConvertFromInvariantString(text);
        }
    }
}

/*
 * Holds the editable corporate color palette and its two permission flags for data binding, and
 * keeps BoardContext.Current.CorporateColors in step as an XML string.
 * LoadCorporateColorConfigurations rebuilds the collection from that string. AddColor, RemoveColor
 * and both flag setters reserialize the whole palette into the context and raise
 * NeedToSaveChangesToFile. Save sends the context string to the server and clears the flag.
 * ApplyReset empties the palette and nulls the context string, leaving persistence to a later
 * Save.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using BoardUtilities;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardUtilities.Globalization;
using BoardServerInterface;

namespace TelriVio
{
    public class CorporateColorViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by every write of the palette to the context and by ApplyReset; cleared by
        /// LoadCorporateColorConfigurations and Save.
        /// </summary>
        public bool NeedToSaveChangesToFile = false;

        public string CorporateColorHelpText
        {
            get
            {
                return Localize.Me("Customize the color palette in compliance to your Corporate Identity. \nClick the Add color button to define a new color using the color picker or RGB code. \nUse the Color Toolip field to type a help text with your corporate guidelines for the right use of that color.");
            }
        }

        private readonly ObservableCollection<CorporateColor> _corporateColors =
            new ObservableCollection<CorporateColor>();

        public ObservableCollection<CorporateColor> CorporateColors
        {
            get  //Collection
            {
                return _corporateColors;
            }

        }

        private bool _allowUseOfTransparent;
        public bool AllowUseOfTransparent
        {
            get { return _allowUseOfTransparent; }
            set
            {
                // The field is assigned before reserializing so the new value is part of the XML
                // written to the context.
                _allowUseOfTransparent = value;
                UpdateCorporateColorConfigsInBoardContext();
                NotifyPropertyChanged("AllowUseOfTransparent");
            }
        }

        private bool _allowUseOfMoreOptions;
        public bool AllowUseOfMoreOptions
        {
            get { return _allowUseOfMoreOptions; }
            set
            {
                _allowUseOfMoreOptions = value;
                UpdateCorporateColorConfigsInBoardContext();
                NotifyPropertyChanged("AllowUseOfMoreOptions");
            }
        }


        /// <summary>
        /// Loading goes through DefaultValues, which writes the backing fields directly, so a load
        /// neither reserializes nor marks the palette as changed.
        /// </summary>
        public void LoadCorporateColorConfigurations()
        {
            NeedToSaveChangesToFile = false;

            var corporateColorConfigsCustomization = BoardBaseClasses.BoardContext.Current.CorporateColors; 

            if (string.IsNullOrEmpty(corporateColorConfigsCustomization))
            {
                // With no stored customization the current transparency setting is kept and
                // AllowUseOfMoreOptions falls back to its default of true.
                DefaultValues(AllowUseOfTransparent);
                return;
            }

            var corporateColorConfigurations = ColorPickerControl.GetCorporateColorConfigurations(corporateColorConfigsCustomization, false);
                
            DefaultValues(corporateColorConfigurations.AllowUseOfTransparent, corporateColorConfigurations.AllowUseOfMoreOptions);

            // Opacity is rebuilt from the alpha byte as a 0–100 percentage and truncated. For
            // example, A = 255 gives 255 / 2.55 = 100, and A = 128 gives 50.19, which becomes 50.
            var _colorsWithComments = corporateColorConfigurations.Colors
                        .Select(colorWithComment => new CorporateColor(
                                                        colorWithComment.Color,
                                                        (int)(colorWithComment.Color.A / 2.55),
                                                        colorWithComment.Comment)).ToList();
            _colorsWithComments.ForEach(_corporateColors.Add);
        }

        public void AddColor(Color color, double opacity, string popupText)
        {
            _corporateColors.Add(new CorporateColor(color, opacity, popupText));

            UpdateCorporateColorConfigsInBoardContext();
        }

        public void RemoveColor(CorporateColor corporateColor)
        {
            _corporateColors.Remove(corporateColor);

            UpdateCorporateColorConfigsInBoardContext();
        }

        /// <summary>
        /// Builds a complete configuration from the current flags and every color, so each call
        /// replaces the previous string in full. The alpha stays inside ColorBrush.Color, which is
        /// why Load can derive opacity from it.
        /// </summary>
        private void UpdateCorporateColorConfigsInBoardContext()
        {
            BoardBaseClasses.BoardContext.Current.CorporateColors = SerializationHelper.SerializeToXmlString(
                                                        new CorporateColorConfigurations()
                                                        {
                                                            AllowUseOfTransparent = this.AllowUseOfTransparent,
                                                            AllowUseOfMoreOptions = this.AllowUseOfMoreOptions,
                                                            Colors = _corporateColors.Select(cc =>
                                                                                     new ColorWithComment()
                                                                                     {
                                                                                         Color = cc.ColorBrush.Color,
                                                                                         Comment = cc.PopupText
                                                                                     }).ToList()
                                                        }
                                                    );

            NeedToSaveChangesToFile = true;
        }

        /// <summary>
        /// Builds a probe instance and relies on Contains, so a match depends on how CorporateColor
        /// defines equality.
        /// </summary>
        public bool ExistingColor(Color color, double opacity, string popupText)
        {
            return _corporateColors.Contains(new CorporateColor(color, opacity, popupText));
        }

        public void Save()
        {
            BoardServerInterface.BoardServerInterface.SaveColorCustomization(BoardBaseClasses.BoardContext.Current.CorporateColors);

            NeedToSaveChangesToFile = false;
        }

        /// <summary>
        /// The flags return to true and the palette empties without reserializing. The context
        /// string is nulled, so a later Load takes the empty-customization path and the next Save
        /// sends the cleared value.
        /// </summary>
        public void ApplyReset()
        {
            DefaultValues();
            BoardBaseClasses.BoardContext.Current.CorporateColors = null;
            NeedToSaveChangesToFile = true;
        }

        /// <summary>
        /// Clears the palette first, then sets the fields rather than the properties so the bound
        /// view is notified without triggering UpdateCorporateColorConfigsInBoardContext.
        /// </summary>
        private void DefaultValues(bool allowUseOfTransparent = true, bool allowUseOfMoreOptions = true)
        {
            _corporateColors.Clear();

            _allowUseOfTransparent = allowUseOfTransparent;
            NotifyPropertyChanged("AllowUseOfTransparent");

            _allowUseOfMoreOptions = allowUseOfMoreOptions;
            NotifyPropertyChanged("AllowUseOfMoreOptions");
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion 
    }

}

/*
 * Edits how one capsule's tile looks: its background, its icon, a label layout, a sparkline layout
 * and the client filters those layouts run with. The constructor loads them through
 * BoardCapsuleManager, and OkCommand saves them back the same way. Each change command opens a
 * modal window; unless it is closed with its Cancel button, its result goes into a bound property
 * and the label or sparkline layout is run again on the server with CurrentFilters. Getters store
 * default brushes and placeholder text lazily, and stored defaults count as no custom value, so
 * saving writes null for them. Sparkline results are also sent through the MvvmLight messenger,
 * with an empty message whenever no chart can be built.
 */
using BoardBaseClasses;
using BoardClientLibrary;
using BoardLayoutConfigurator;
using BoardSelectionConfigurator;
using BoardToolbox.Controls;
using TelriVio.ViewModelUtils;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardSharedStructures;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TelriVio
{
public class CapsuleTilePropertiesViewModel : BoardViewModelBase
   {
   /// <summary>
   /// Shared icon brush, shown when no icon is set and used by IconIsDefault as the value it
   /// compares the stored icon against.
   /// </summary>
   private static readonly Brush DefaultIcon = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/TelriVio;component/EvvaRex/CapsuleTileProperties/Icons/default-icon.png")));
   /// <summary>
   /// Placeholder label text, returned by LabelLayoutResult whenever no computed text is stored,
   /// including after UpdateLabelLayout sets it to null.
   /// </summary>
   private static readonly string LabelLayoutResultDefaultValue = "<Footer Title> <Footer Value>";
   private static readonly Brush TileBackgroundDefaultColor = Brushes.White;
   private static readonly Brush ForegroundDefaultColor = Brushes.Black;
   /// <summary>
   /// White text for dark tiles; Foreground picks it when the tile background is not bright.
   /// </summary>
   private static readonly Brush LightForegroundDefaultColor = Brushes.White;

   /// <summary>
   /// Its Location and Path key the load and save calls, and its Path is passed to every layout
   /// run.
   /// </summary>
   private readonly Capsule _currentCapsule;

   /// <summary>
   /// Properties as last loaded or saved. Null when the capsule has none stored, which makes
   /// OkCanExecute test for any custom value and makes OkExecute build a new object. After a save
   /// it is the object just saved, so later edits are compared against it.
   /// </summary>
   private CapsuleTileProperties _originalProperties;

   private RelayCommand _okCommand;
   private RelayCommand _cancelCommand;
   private RelayCommand _changeBackgroundCommand;
   private RelayCommand _clearBackgroundCommand;
   private RelayCommand _changeIconCommand;
   private RelayCommand _clearIconCommand;
   private RelayCommand _changeLabelLayoutCommand;
   private RelayCommand _clearLabelLayoutCommand;
   private RelayCommand _changeSparklineLayoutCommand;
   private RelayCommand _clearSparklineLayoutCommand;
   private RelayCommand _openSelectWindowCommand;

   private Brush _icon;
   private ValueControlLayout _labelLayout;
   private string _labelLayoutResult;
   private SparklineLayout _sparklineLayout;
   private SparklineLayoutResponseMessage _sparklineLayoutResult;
   private Brush _tileBackground;
   private Brush _labelBackground;
   private Brush _labelForeground;
   private ClientFilters _currentFilters;

   public RelayCommand OkCommand =>
      _okCommand ?? (
         _okCommand = new RelayCommand(OkExecute, OkCanExecute)
         );

   public RelayCommand CancelCommand =>
      _cancelCommand ?? (
         _cancelCommand = new RelayCommand(CancelExecute)
         );

   public RelayCommand ChangeBackgroundCommand =>
      _changeBackgroundCommand ?? (
         _changeBackgroundCommand = new RelayCommand(ChangeBackgroundCommandExecute)
         );

   public RelayCommand ClearBackgroundCommand =>
      _clearBackgroundCommand ?? (
         _clearBackgroundCommand = new RelayCommand(
            () =>
               {
               // Storing null makes the getter fall back to white on the next read. The sparkline
               // is rebuilt because its title and series colours come from the tile background.
               TileBackground = null;
               UpdateSparklikeLayout();
               },
            () => TileBackground != null && !BackgroundIsDefault()
            )
         );

   public RelayCommand ChangeIconCommand =>
      _changeIconCommand ?? (
         _changeIconCommand = new RelayCommand(ChangeIconCommandExecute)
         );

   public RelayCommand ClearIconCommand =>
      _clearIconCommand ?? (
         _clearIconCommand = new RelayCommand(
            () => Icon = null,
            () => Icon != null && !IconIsDefault()
            )
         );

   public RelayCommand ChangeLabelLayoutCommand =>
      _changeLabelLayoutCommand ?? (
         _changeLabelLayoutCommand = new RelayCommand(ChangeLabelLayoutCommandExecute)
         );

   public RelayCommand ClearLabelLayoutCommand =>
      _clearLabelLayoutCommand ?? (
         _clearLabelLayoutCommand = new RelayCommand(
            ClearLabelLayoutCommandExecute,
            () => LabelLayout != null
            )
         );

   public RelayCommand ChangeSparklineLayoutCommand =>
      _changeSparklineLayoutCommand ?? (
         _changeSparklineLayoutCommand = new RelayCommand(ChangeSparklineLayoutCommandExecute)
         );

   public RelayCommand ClearSparklineLayoutCommand =>
      _clearSparklineLayoutCommand ?? (
         _clearSparklineLayoutCommand = new RelayCommand(
            ClearSparklineLayoutCommandExecute,
            () => SparklineLayout != null
            )
         );

   public RelayCommand OpenSelectWindowCommand =>
      _openSelectWindowCommand ?? (
         _openSelectWindowCommand = new RelayCommand(
            OpenSelectWindowCommandExecute,
            () => LabelLayout != null || SparklineLayout != null
            )
         );

   /// <summary>
   /// Underscores are shown as spaces, e.g. "Sales_By_Region" becomes "Sales By Region".
   /// </summary>
   public string CapsuleName => _currentCapsule.Name.Replace("_", " ");

   public Brush Icon
      {
      // The first read stores DefaultIcon in the field, so IconIsDefault can tell the default from
      // a custom brush. An assigned null becomes the default again on the next read.
      get => _icon ?? (_icon = DefaultIcon);
      set
         {
         _icon = value;
         RaisePropertyChanged("Icon");
         }
      }

   public ValueControlLayout LabelLayout
      {
      get => _labelLayout;
      set
         {
         _labelLayout = value;
         RaisePropertyChanged("LabelLayout");
         }
      }

   public string LabelLayoutResult
      {
      // Storing the placeholder here means a null result set by UpdateLabelLayout shows as
      // "<Footer Title> <Footer Value>".
      get => _labelLayoutResult ?? (_labelLayoutResult = LabelLayoutResultDefaultValue);
      set
         {
         _labelLayoutResult = value;
         RaisePropertyChanged("LabelLayoutResult");
         }
      }

   public SparklineLayout SparklineLayout
      {
      get => _sparklineLayout;
      set
         {
         _sparklineLayout = value;
         RaisePropertyChanged("SparklineLayout");
         }
      }

   public SparklineLayoutResponseMessage SparklineLayoutResult
      {
      get => _sparklineLayoutResult;
      set
         {
         _sparklineLayoutResult = value;
         RaisePropertyChanged("SparklineLayoutResult");
         }
      }

   public Brush TileBackground
      {
      // Lazy default: a null field becomes white on the first read and stays stored.
      get => _tileBackground ?? (_tileBackground = TileBackgroundDefaultColor);
      set
         {
         _tileBackground = value;
         RaisePropertyChanged("TileBackground");
         // Foreground, AlertBackground and LabelForeground fall back on the tile background when
         // their own fields are null, so bindings to them must refresh too.
         RaisePropertyChanged("Foreground");
         RaisePropertyChanged("AlertBackground");
         RaisePropertyChanged("LabelForeground");
         RaisePropertyChanged("Icon");
         }
      }

   /// <summary>
   /// Example: a black tile gives white text; the default white tile gives black text.
   /// </summary>
   public Brush Foreground => !HtmlUtils.IsBright(TileBackground) ? LightForegroundDefaultColor : ForegroundDefaultColor;

   public Brush AlertBackground
      {
      // A null label background lets the label blend into the tile.
      get => _labelBackground ?? TileBackground;
      set
         {
         _labelBackground = value;
         RaisePropertyChanged("AlertBackground");
         }
      }

   public Brush LabelForeground
      {
      // A null label colour falls back to the text colour that contrasts with the tile background.
      get => _labelForeground ?? Foreground;
      set
         {
         _labelForeground = value;
         RaisePropertyChanged("LabelForeground");
         }
      }

   public ClientFilters CurrentFilters
      {
      // Created on first read so callers never see null. Because of this, OkCanExecute tests the
      // stored field when there are no stored properties.
      get => _currentFilters ?? (_currentFilters = new ClientFilters());
      set => _currentFilters = value;
      }


   /// <summary>
   /// Construction already reads the stored properties and may run both layouts on the server.
   /// </summary>
   public CapsuleTilePropertiesViewModel(Capsule currentCapsule)
      {
      _currentCapsule = currentCapsule;
      SetupDefaultValues();
      }


   private void SetupDefaultValues()
      {
      // A wait cursor covers the load and the layout runs; finally always resets it.
      MouseManager.SetWait();
      try
         {
         _originalProperties = BoardCapsuleManager.CapsuleManager.GetCapsuleTileProperties(_currentCapsule.Location, _currentCapsule.Path);
         if (_originalProperties == null)
            {
            // Nothing is stored yet: the fields stay null, the getters supply defaults and no
            // layout is run.
            return;
            }

         // The setters raise change notifications for bound views; a null stored icon or
         // background shows as the default again when read.
         Icon = _originalProperties.Icon;
         TileBackground = _originalProperties.Background;
         LabelLayout = _originalProperties.LabelLayout;
         SparklineLayout = _originalProperties.SparklineLayout;
         CurrentFilters = _originalProperties.ClientFilters;
         // Both results run their layouts with CurrentFilters, so the filters and layouts must be
         // assigned before these calls.
         UpdateLabelLayout();
         UpdateSparklikeLayout();
         }
      finally
         {
         MouseManager.SetToNull();
         }
      }


   /// <summary>
   /// True when there are unsaved changes. Default icon and background become null before
   /// comparing, matching what OkExecute saves. Example: stored background null, the getter yields
   /// white, BackgroundIsDefault is true, the compared value is null, so no change is reported.
   /// </summary>
   private bool OkCanExecute()
      {
      if (_originalProperties == null)
         {
         // With nothing stored yet, any custom value counts as a change.
         if ((Icon != null && !IconIsDefault()) || (TileBackground != null && !BackgroundIsDefault()) || LabelLayout != null || _currentFilters != null || SparklineLayout != null)
            {
            return true;
            }
         }
      else
         {
         // The static Equals is true when both sides are null, or when the first side's Equals
         // accepts the second.
         if (!Equals(_originalProperties.Icon, Icon != null && !IconIsDefault() ? Icon : null))
            {
            return true;
            }

         if (!Equals(_originalProperties.Background, TileBackground != null && !BackgroundIsDefault() ? TileBackground : null))
            {
            return true;
            }

         if (!Equals(_originalProperties.LabelLayout, LabelLayout))
            {
            return true;
            }

         if (!Equals(_originalProperties.SparklineLayout, SparklineLayout))
            {
            return true;
            }

         if (!Equals(_originalProperties.ClientFilters, CurrentFilters))
            {
            return true;
            }
         }

      return false;
      }


   private void OkExecute()
      {
      // Edits the loaded object in place, or a new one when nothing was loaded.
      var capsuleTileProperties = _originalProperties ?? new CapsuleTileProperties();
      // Defaults are saved as null, so a capsule on default looks stores no custom brush.
      capsuleTileProperties.Background = BackgroundIsDefault() ? null : TileBackground;
      capsuleTileProperties.Icon = IconIsDefault() ? null : Icon;
      capsuleTileProperties.LabelLayout = LabelLayout;
      capsuleTileProperties.SparklineLayout = SparklineLayout;
      capsuleTileProperties.ClientFilters = CurrentFilters;

      MouseManager.SetWait();
      try
         {
         BoardCapsuleManager.CapsuleManager.SaveCapsuleTileProperties(_currentCapsule.Location, _currentCapsule.Path, capsuleTileProperties);
         // The notification is sent to the element named "Workspace" in the main window.
         WorkspaceCommands.ShowNotification.Execute(new Notification(
            string.Format(Localize.Me("Changes have been saved."), BoardContext.Current.SelectedHost.Title), false),
            BoardContext.Current.MainWindow.FindName("Workspace") as IInputElement
            );
         // Reached only if the save returned normally; this becomes the new baseline, so
         // OkCanExecute returns false until the next edit.
         _originalProperties = capsuleTileProperties;
         }
      finally
         {
         MouseManager.SetToNull();
         }
      }


   private void CancelExecute()
         {
         // With no pending changes nothing is asked. Otherwise Yes saves, and No leaves the edited
         // values in this view model unsaved.
         if (!OkCanExecute())
            {
            return;
            }
      var r = BoardMessageBox.Show("There are some pending changes.\n\nDo you want to save?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question);
      if (r == MessageBoxResult.Yes)
         {
         OkExecute();
         }
      }


   private void ChangeBackgroundCommandExecute()
      {
      // Opens on the Colors tab with the current background as its starting value.
      var customBackgroundConfigurationPage = new CustomBackgroundConfigurationWindow(TileBackground, BackgroundTabs.Colors);
      var modalWindow = new BoardModalWindow(customBackgroundConfigurationPage, new[] {customBackgroundConfigurationPage.OkButton, customBackgroundConfigurationPage.CancelButton})
         {
         Title = Localize.Me("Custom Background")
         };
      modalWindow.WindowClosed += delegate(object sender, DialogCloseEventArgs e)
         {
         var win = e.DialogContent as CustomBackgroundConfigurationWindow;
         if (win == null)
            {
            return;
            }

         // Any other closing button, OK included, applies the window's TempProperties. A value
         // that is not a Brush becomes null, so the tile falls back to white.
         if (win.CancelButton.Equals(e.ClickedClosingButton))
            {
            return;
            }

         TileBackground = win.TempProperties as Brush;
         // The sparkline is rebuilt because its colours come from the background.
         UpdateSparklikeLayout();
         };
      modalWindow.ShowDialog();
      }


   private void ChangeIconCommandExecute()
      {
      // The default icon is passed as null so the picker, opened on its Images tab, starts empty.
      Brush icon = IconIsDefault() ? null : Icon;
      var customBackgroundConfigurationPage = new CustomBackgroundConfigurationWindow(icon, BackgroundTabs.Images);
      var modalWindow = new BoardModalWindow(customBackgroundConfigurationPage, new[] {customBackgroundConfigurationPage.OkButton, customBackgroundConfigurationPage.CancelButton})
         {
         Title = Localize.Me("Custom Background")
         };
      modalWindow.WindowClosed += delegate(object sender, DialogCloseEventArgs e)
         {
         var win = e.DialogContent as CustomBackgroundConfigurationWindow;
         if (win == null)
            {
            return;
            }

         if (win.CancelButton.Equals(e.ClickedClosingButton))
            {
            return;
            }

         Icon = win.TempProperties as Brush;
         };
      modalWindow.ShowDialog();
      }


   private void ChangeLabelLayoutCommandExecute()
      {
      // With no label layout yet, a new one starts on the last database used on the connected
      // host.
      var layoutForWindow = new LayoutWindow(LabelLayout ?? new ValueControlLayout(GetLastDatabase()), false, "Label", new List<int>(),true)
         {
         IsDbChoiceVisible = Visibility.Visible,
         IsDbLabelVisible = Visibility.Collapsed
         };
      var modalWindow = new BoardModalWindow(layoutForWindow, new[] {layoutForWindow.OkButton, layoutForWindow.CancelButton, layoutForWindow.ApplyButton})
         {
         Title = Localize.Me("Layout")
         };
      modalWindow.WindowClosed += delegate(object sender, DialogCloseEventArgs e)
         {
         var win = e.DialogContent as LayoutWindow;
         if (win == null)
            {
            return;
            }

         if (win.CancelButton.Equals(e.ClickedClosingButton))
            {
            return;
            }

         // A null PersistentUserLayout clears the label layout; otherwise the window's layout goes
         // through Cloner.Clone before it is stored.
         var newLabelLayout = win.PersistentUserLayout == null ? null : Cloner.Clone(win.PersistentUserLayout) as ValueControlLayout;
         // Must run before LabelLayout is replaced, since it reads the old layout's database to
         // drop its selection; the sparkline layout is passed so a database it still uses is kept.
         UpdateCurrentClientFilter(LabelLayout, newLabelLayout, SparklineLayout);

         LabelLayout = newLabelLayout;
         UpdateLabelLayout();
         };
      // Opened at 850 by 700.
      modalWindow.ShowDialog(850, 700, true);
      }


   private void ClearLabelLayoutCommandExecute()
      {
      LabelLayout = null;
      UpdateLabelLayout();
      }


   private void ChangeSparklineLayoutCommandExecute()
      {
      SparklineLayout sparklineLayout = SparklineLayout ?? new SparklineLayout(GetLastDatabase());
      // Set on the stored sparkline layout itself when one exists, before the window opens.
      sparklineLayout.SkipRowIsTemporalCheck = true;

      var layoutForWindow = new LayoutWindow(sparklineLayout, false, "Sparkline", new List<int>(), true)
         {
         IsDbChoiceVisible = Visibility.Visible,
         IsDbLabelVisible = Visibility.Collapsed
         };

      var modalWindow = new BoardModalWindow(layoutForWindow, new[] {layoutForWindow.OkButton, layoutForWindow.CancelButton, layoutForWindow.ApplyButton})
         {
         Title = Localize.Me("Layout")
         };

      modalWindow.WindowClosed += delegate(object sender, DialogCloseEventArgs e)
         {
         var win = e.DialogContent as LayoutWindow;
         if (win == null)
            {
            return;
            }

         if (win.CancelButton.Equals(e.ClickedClosingButton))
            {
            return;
            }

         var newSparklineLayout = win.PersistentUserLayout == null ? null : Cloner.Clone(win.PersistentUserLayout) as SparklineLayout;
         // Same order as for the label: the filters are adjusted from the old sparkline layout,
         // keeping the label layout's database.
         UpdateCurrentClientFilter(SparklineLayout, newSparklineLayout, LabelLayout);

         SparklineLayout = newSparklineLayout;
         UpdateSparklikeLayout();
         };
      modalWindow.ShowDialog(850, 700, true);
      }


   private void ClearSparklineLayoutCommandExecute()
      {
      SparklineLayout = null;
      UpdateSparklikeLayout();
      }


   private void OpenSelectWindowCommandExecute()
      {
      // With no selections at all, an entry for the last database is added so the window has one
      // to edit.
      if (CurrentFilters.Selections.Count == 0)
         {
         CurrentFilters.Selections.Add(GetLastDatabase(), null);
         }

      var selectWindow = new SelectionConfigurationWindow(
         true, 
         CurrentFilters,
         GetLastDatabase());
      var modalWindow = new BoardModalWindow(selectWindow, new[] {selectWindow.OkButton, selectWindow.CancelButton})
         {
         Title = Localize.Me("Selection")
         };
      modalWindow.WindowClosed += delegate(object sender, DialogCloseEventArgs e)
         {
         var win = e.DialogContent as SelectionConfigurationWindow;
         if (win == null)
            {
            return;
            }

         if (win.CancelButton.Equals(e.ClickedClosingButton))
            {
            return;
            }

         // Both layouts run with CurrentFilters, so both are run again with the new filters.
         CurrentFilters = win.ClientFilters;
         UpdateLabelLayout();
         UpdateSparklikeLayout();
         };
      modalWindow.ShowDialog(668, 700, true);
      }


   /// <summary>
   /// Builds the label text as "Title Value" and sets the label colours from the layout's colour
   /// coding.
   /// </summary>
   private void UpdateLabelLayout()
      {
      if (LabelLayout == null || LabelLayout.CoreLayout == null)
         {
         // No core layout: the text falls back to the placeholder and both label colours fall back
         // to the tile colours.
         LabelLayoutResult = null;
         LabelForeground = null;
         AlertBackground = null;
         return;
         }

      MouseManager.SetWait();

      try
         {
         // The server gets a clone of the core layout, not LabelLayout.CoreLayout itself.
         CoreLayout coreLayout = Cloner.Clone(LabelLayout.CoreLayout);

         string valueToDisplay = string.Empty;
         ColorCoding colorCoding = null;

         // Despite its name, true when the layout has at least one block; only then is the layout
         // run.
         bool noBlocks = coreLayout.Blocks != null && coreLayout.Blocks.Count > 0;
         if (noBlocks)
            {
            // Perform the layout.
            LayoutResponse layoutResponse = ServiceLocator.BoardServerService.ExecuteLayout(coreLayout, CurrentFilters, _currentCapsule.Path, Guid.Empty, "Capsule Properties");

            // Get the value to display.
            valueToDisplay = LayoutUtilities.GetValueToDisplay(LabelLayout, layoutResponse, ValueToDisplayEnum.InitialValue);

            // Get the conditional formatting.
            colorCoding = LayoutUtilities.DetermineColorCoding(LabelLayout, layoutResponse);
            }

         // Now create the text to display on the label.
         var textToDisplay = new StringBuilder();
         // Example: title "Revenue" and value "1,200" give "Revenue 1,200"; a title alone gives
         // "Revenue"; neither gives null, so the placeholder shows.
         if (!String.IsNullOrEmpty(coreLayout.Title))
            {
            textToDisplay.Append(coreLayout.Title);
            }

         if (!String.IsNullOrEmpty(coreLayout.Title) && !String.IsNullOrEmpty(valueToDisplay))
            {
            textToDisplay.Append(" ");
            }

         if (!String.IsNullOrEmpty(valueToDisplay))
            {
            textToDisplay.Append(valueToDisplay);
            }

         string text = textToDisplay.ToString();
         LabelLayoutResult = string.IsNullOrEmpty(text)
            ? null
            : text;

         // Update conditional formatting if there are cells in the layout.
         if (!noBlocks)
            {
            // Without blocks there is no colour coding, and the label colours keep their previous
            // values.
            return;
            }

         // The block at ValueCubeId decides how the colour coding is applied; a null block leaves
         // the colours unchanged.
         Block valueCube = LabelLayout.CoreLayout.Blocks[LabelLayout.ValueCubeId];
         if (valueCube == null)
            {
            return;
            }

         // Text colours the text on the tile background, Background colours the label background
         // with contrasting text, and TextAndBackground sets a coloured background with
         // transparent text. Any other alert type leaves the colours unchanged.
         switch (valueCube.AlertType)
            {
            case AlertTypeEnum.Text:
               LabelForeground = colorCoding != null && colorCoding.TextColor != null ? colorCoding.TextColor : null;
               AlertBackground = TileBackground;
               break;
            case AlertTypeEnum.Background:
               AlertBackground = colorCoding != null && colorCoding.BackColor != null ? colorCoding.BackColor : null;
               // When no background colour applies, AlertBackground falls back on the tile, so
               // contrast is judged against what is actually shown.
               LabelForeground = HtmlUtils.IsBright(AlertBackground) ? ForegroundDefaultColor : LightForegroundDefaultColor;
               break;
            case AlertTypeEnum.TextAndBackground:
               AlertBackground = colorCoding != null && colorCoding.BackColor != null ? colorCoding.BackColor : null;
               LabelForeground = Brushes.Transparent;
               break;
            }
         }
      finally
         {
         MouseManager.SetToNull();
         }
      }


   /// <summary>
   /// Runs the sparkline layout and turns its rows into chart points, sending the result through
   /// the messenger. On every path that builds no chart an empty message is sent, so listeners can
   /// clear the chart.
   /// </summary>
   private void UpdateSparklikeLayout()
      {
      // Cleared first, so an earlier result never survives a failed run.
      SparklineLayoutResult = null;
      if (SparklineLayout == null || SparklineLayout.CoreLayout == null)
         {
         MessengerInstance.Send(new SparklineLayoutResponseMessage());
         return;
         }
      MouseManager.SetWait();

      try
         {

         CoreLayout coreLayout = Cloner.Clone(SparklineLayout.CoreLayout);
         LayoutResponse layoutResponse = ServiceLocator.BoardServerService.ExecuteLayout(coreLayout, CurrentFilters, _currentCapsule.Path, Guid.Empty, "Capsule Properties");
         
         if (layoutResponse == null || layoutResponse.Values == null)
            {
            MessengerInstance.Send(new SparklineLayoutResponseMessage());
            return;
            }       

         // Construct the ValuesDictionary
         double minValue = 0.0;
         double maxValue = 0.0;
         var values = new List<KeyValuePair<string, double>>();
         // Rows before index 2 are skipped, and column 1 of each row is read as its label; rows
         // without a label are dropped.
         for (int i = 2; i < layoutResponse.Values.GetLength(0); i++)
            {
            object header = layoutResponse.Values[i, 1];
            if (header == null || string.IsNullOrEmpty(header.ToString()))
               {
               continue;
               }

            string head = header.ToString().Trim();

            // The value column is found from the position of the value block in the result.
            object value = layoutResponse.Values[i, coreLayout.GetColumnPositionInResult(SparklineLayout.ValueCubeId, layoutResponse)];
            // An empty cell is plotted as 0 but leaves min and max alone. Both start at 0, so the
            // range always includes 0: values 5 and 8 give 0..8, and -3 and 4 give -3..4.
            if (value == null || string.IsNullOrEmpty(value.ToString()))
               {
               values.Add(new KeyValuePair<string, double>(head, 0));
               }
            else
               {
               double dblValue = 0;
               value.ToString().BoardTryParseNumber(ref dblValue);
               values.Add(new KeyValuePair<string, double>(head, dblValue));
               maxValue = Math.Max(maxValue, dblValue);
               minValue = Math.Min(minValue, dblValue);
               }
            }

         // Every row was skipped, so there is nothing to chart.
         if (values.Count == 0)
            {
            MessengerInstance.Send(new SparklineLayoutResponseMessage());
            return;
            }

         Block block = coreLayout.GetBlockByID(SparklineLayout.ValueCubeId);
         // The series is drawn in a fixed grey on bright tiles and in white otherwise; the title
         // uses Foreground.
         SparklineLayoutResult = new SparklineLayoutResponseMessage
            {
            Type = GetChartType(coreLayout, BoardContext.Current.GetDataDictionary(coreLayout.DatabaseName)),
            Values = values,
            Title = SparklineLayout.CoreLayout.Title,
            TitleForeground = Foreground,
            SeriesColor = HtmlUtils.IsBright(TileBackground) ? new SolidColorBrush(Color.FromRgb(69, 69, 69)) : Brushes.White,
            SeriesName = block == null ? string.Empty : block.Label,
            MinValue = minValue,
            MaxValue = maxValue
            };

         MessengerInstance.Send(SparklineLayoutResult);
         }

      catch (Exception)
         {
         // Any exception, from the server call or from reading the data dictionary, ends in an
         // empty message instead of propagating, and SparklineLayoutResult stays null.
         MessengerInstance.Send(new SparklineLayoutResponseMessage());
         }

      finally
         {
         MouseManager.SetToNull();
         }
      }


   /// <summary>
   /// Temporal when the first row entity index belongs to an active temporal entity in the data
   /// dictionary; with no row axis it is Normal. Example: ByRowIdx [3, 5] with temporal entity Idx
   /// 3 gives Temporal.
   /// </summary>
   private SparklineType GetChartType(CoreLayout coreLayout, DataDictionary dataDictionary)
      {
      ReadOnlyCollection<Entity> temporalEntities = dataDictionary.Entities_TemporalActive;
      if (coreLayout.ByRowIdx == null || coreLayout.ByRowIdx.Count == 0)
         {
         return SparklineType.Normal;
         }

      int byRowIdx = coreLayout.ByRowIdx[0];
      bool isTemporal = temporalEntities.Any(t => t.Idx == byRowIdx);
      return isTemporal ? SparklineType.Temporal : SparklineType.Normal;
      }


   private bool BackgroundIsDefault()
      {
      // Reads the field, not the getter, so no default is stored as a side effect; a null field
      // gives false.
      return _tileBackground != null && Equals(_tileBackground, TileBackgroundDefaultColor);
      }


   private bool IconIsDefault()
      {
      // Same rule as for the background: a null field gives false and stores nothing.
      return _icon != null && Equals(_icon, DefaultIcon);
      }


   /// <summary>
   /// Keeps the filter selections in step with the databases the two layouts use. Example: label on
   /// "A", sparkline on "B", label moved to "C": "A" is removed and "C" added. Had the label moved
   /// to "B", "A" would go and "B" stays as it was. "A" is kept if the other layout also uses it.
   /// </summary>
   private void UpdateCurrentClientFilter(ValueControlLayout oldLayout, ValueControlLayout newLayout, ValueControlLayout layoutToKeep)
      {
      string oldDatabaseName = GetDatabaseName(oldLayout);
      string newDatabaseName = GetDatabaseName(newLayout);
      string databaseNameToKeep = GetDatabaseName(layoutToKeep);

      // No change.
      if (newDatabaseName == oldDatabaseName)
         {
         return;
         }

      // Removing old database.
      if (!String.IsNullOrEmpty(oldDatabaseName) && oldDatabaseName != databaseNameToKeep && CurrentFilters.Selections.Contains(oldDatabaseName))
         {
         CurrentFilters.Selections.Remove(oldDatabaseName);
         }

      // Adding new database.
      if (!String.IsNullOrEmpty(newDatabaseName) && !CurrentFilters.Selections.Contains(newDatabaseName))
         {
         CurrentFilters.Selections.Add(newDatabaseName, null);
         }
      }

   
   private static string GetLastDatabase()
      {
      // The database last used on the connected host, as recorded in the client settings.
      string lastDatabase = ClientSettings.Default.GetLastDatabase(BoardContext.Current.ConnectedHost);
      return lastDatabase;
      }


   private string GetDatabaseName(ValueControlLayout layout)
      {
      // Empty when the layout, its core layout or its blocks are missing, so layout changes from
      // or to nothing add or remove no selection.
      if (layout == null || layout.CoreLayout == null || layout.CoreLayout.Blocks == null)
         {
         return string.Empty;
         }

      Block block = layout.CoreLayout.GetBlockByID(layout.ValueCubeId);
      if (block != null)
         {
         // The value block's database, which may itself be null or empty;
         // UpdateCurrentClientFilter skips both cases.
         return block.DatabaseName;
         }

      return string.Empty;
      }
   }
}

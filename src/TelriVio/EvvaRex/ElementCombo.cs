/*
 * Provides a ComboBox that lists elements of one entity in one database, both supplied through
 * dependency properties. On first load it fills itself with the unfiltered global elements, then
 * on each letter or Backspace key-up it queries again using its lowercased text. With no entity or
 * an unavailable database the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardClientLibrary.DataStructures;
using BoardSharedStructures;
using BoardSharedStructures.CodeQuery;
using BoardUtilities;
using BoardUtilities.Constants;

namespace TelriVio.EvvaRex
{
  public class ElementCombo : ComboBox
  {
    public static readonly DependencyProperty DbNameProperty =
      DependencyProperty.Register("DbName", typeof(string), typeof (ElementCombo), null);

    public static readonly DependencyProperty CurrentEntityProperty =
      DependencyProperty.Register("CurrentEntity", typeof (Entity), typeof (ElementCombo), null);

    public ElementCombo()
    {
      Loaded += ElementCombo_Loaded;
    }

    /// <summary>
    /// Detaches itself so reloading the control does not refill it or attach the key handler twice.
    /// </summary>
    private void ElementCombo_Loaded(object sender, RoutedEventArgs e)
    {
      Loaded -= ElementCombo_Loaded;
      // First, refresh the items in the combo.
      ItemsSource = GetFilteredElements(null);

      KeyUp += KeyUpOnCombo;
    }

    private void KeyUpOnCombo(object sender, KeyEventArgs e)
    {
      // Only A to Z and Backspace refresh the list; digits and other keys leave it unchanged.
      if ((e.Key >= Key.A && e.Key <= Key.Z) || e.Key == Key.Back)
        ItemsSource = GetFilteredElements(Text);
    }

    /// <summary>
    /// A null search text means no filter and is treated as empty.
    /// </summary>
    public List<Element> GetFilteredElements(string searchText)
    {
      if (CurrentEntity == null || !BoardContext.Current.AvailableDatabases.Contains(DbName))
        return new List<Element>();
      if (searchText == null)
        searchText = string.Empty;
      var el = new EntityElementsList(CurrentEntity, DbName, searchText.ToLower(), SearchOption.Only_Globals);
      return el.Elements;
    }

    public string DbName
    {
      get { return ((string)GetValue(DbNameProperty)); }
      set { SetValue(DbNameProperty, value); }
    }

    public Entity CurrentEntity
    {
      get { return ((Entity)GetValue(CurrentEntityProperty)); }
      set { SetValue(CurrentEntityProperty, value); }
    }
  }
}

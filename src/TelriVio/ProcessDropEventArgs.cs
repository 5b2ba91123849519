/*
 * Carries the data of a drop that moves an item within an ObservableCollection: the collection,
 * the item, its old and new indices and the allowed effects.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace TelriVio
{
  public class ProcessDropEventArgs<ItemType> : EventArgs where ItemType : class
  {
    private ObservableCollection<ItemType> itemsSource;
    private ItemType dataItem;
    private int oldIndex;
    private int newIndex;
    private DragDropEffects allowedEffects;
    /// <summary>
    /// The only writable member; it stays at DragDropEffects.None until a handler sets it.
    /// </summary>
    private DragDropEffects effects;

    /// <summary>
    /// Internal, so only code in this assembly creates these arguments; Effects is not set here.
    /// </summary>
    internal ProcessDropEventArgs(ObservableCollection<ItemType> itemsSource, ItemType dataItem, int oldIndex, int newIndex, DragDropEffects allowedEffects)
    {
      this.itemsSource = itemsSource;
      this.dataItem = dataItem;
      this.oldIndex = oldIndex;
      this.newIndex = newIndex;
      this.allowedEffects = allowedEffects;
    }

    public ObservableCollection<ItemType> ItemsSource
    {
      get { return this.itemsSource; }
    }

    public ItemType DataItem
    {
      get { return this.dataItem; }
    }

    public int OldIndex
    {
      get { return this.oldIndex; }
    }

    public int NewIndex
    {
      get { return this.newIndex; }
    }

    public DragDropEffects AllowedEffects
    {
      get { return this.allowedEffects; }
    }

    public DragDropEffects Effects
    {
      get { return this.effects; }
      set { this.effects = value; }
    }
  }
}

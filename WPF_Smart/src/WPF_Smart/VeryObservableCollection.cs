/*
 * This observable collection also raises a Replace change when any item raises PropertyChanged, so
 * bound views refresh on edits inside an item. It also sorts itself in place by one or two string
 * properties, found by reflection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;

namespace WPF_Smart
{
  public class VeryObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
  {
    public VeryObservableCollection() : base() { }
    public VeryObservableCollection(IEnumerable<T> pItems) : this()
    {
      foreach (var item in pItems)
      {
        this.Add(item);
      }
    }
    /// <summary>
    /// Handlers are kept balanced. Replace detaches from the old item and attaches to the new one,
    /// so an item that is listed once holds exactly one handler.
    /// </summary>
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      if (e.Action == NotifyCollectionChangedAction.Remove ||
          e.Action == NotifyCollectionChangedAction.Replace)
      {
        // Handlers are detached from removed items and attached to added ones, so items no longer
        // in the list raise no events. A Clear is handled in ClearItems.
        foreach (T item in e.OldItems)
        {
          item.PropertyChanged -= new PropertyChangedEventHandler(ItemPropertyChanged);
        }
      }
      if (e.Action == NotifyCollectionChangedAction.Add ||
          e.Action == NotifyCollectionChangedAction.Replace)
      {
        foreach (T item in e.NewItems)
        {
          item.PropertyChanged += new PropertyChangedEventHandler(ItemPropertyChanged);
        }
      }
      base.OnCollectionChanged(e);
    }
    protected override void ClearItems()
    {
      foreach (T item in this)
      {
        item.PropertyChanged -= new PropertyChangedEventHandler(ItemPropertyChanged);
      }
      base.ClearItems();
    }
    private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The item is reported as replaced by itself at its own index. This passes through the
      // override above, which detaches and re-attaches the handler, so the count stays at one.
      NotifyCollectionChangedEventArgs args =
        new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, this.IndexOf((T)sender));
      OnCollectionChanged(args);
    }

    private string _sortby1;
    private string _sortby2;
    private bool twoproperties;

    private String getSortValue(T item)
    {
      // Two keys are joined with "|", so "A" and "B" sort as "A|B". A null single value sorts as
      // an empty string.
      if (twoproperties)
        return (String)typeof(T).GetProperty(_sortby1).GetValue(item) + "|" + (String)typeof(T).GetProperty(_sortby2).GetValue(item);

      return (String)typeof(T).GetProperty(_sortby1).GetValue(item) ?? "";
    }

    private void Quicksort(int left, int right)
    {
      int i = left, j = right;
      // Hoare-style quicksort around the middle element, using culture-aware String.CompareTo.
      // Each swap is two SetItem calls: the first attaches a second handler to item j and the
      // second removes it again, so the counts stay balanced.
      String pivot = getSortValue(this.ElementAt((left + right) / 2));
      while (i <= j)
      {
        while (getSortValue(this.ElementAt(i)).CompareTo(pivot) < 0)
          i++;
        while (getSortValue(this.ElementAt(j)).CompareTo(pivot) > 0)
          j--;

        if (i <= j)
        {
          T tmp = this.ElementAt(i);
          this.SetItem(i, this.ElementAt(j));
          this.SetItem(j, tmp);
          i++;
          j--;
        }
      }

      if (left < j)
        Quicksort(left, j);

      if (i < right)
        Quicksort(i, right);
    }

    public void SortBy(string propertyname1, string propertyname2 = "")
    {
      // Sorting does nothing for fewer than two items, for an empty first name, or when either
      // named property is not a string.
      if (this.Count() < 2) return;
      if (propertyname1.Length < 1) return;
      if (typeof(T).GetProperty(propertyname1).PropertyType != typeof(string)) return;
      twoproperties = propertyname2.Length > 0;
      if (twoproperties && typeof(T).GetProperty(propertyname2).PropertyType != typeof(string)) return;
      _sortby1 = propertyname1;
      _sortby2 = propertyname2;
      Quicksort(0, this.Count() - 1);
    }
  }
}

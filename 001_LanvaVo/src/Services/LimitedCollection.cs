/*
 * An observable collection that silently ignores inserts once MaxCount items are held (0 means no
 * limit) and refills itself through InitializeList when it becomes empty while AutoFillEmptyList
 * is true.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LanvaVo.Services
{
  public abstract class LimitedCollection<T> : ObservableCollection<T>
  {
    private bool _autoFillEmptyList;

    public int MinCount;
    public int MaxCount;

    protected LimitedCollection(bool autoFillEmptyList = true)
    {
      // With the default true, this setter call already runs InitializeList before a derived
      // constructor body runs.
      AutoFillEmptyList = autoFillEmptyList;
    }

    public abstract void InitializeList(int count = 5);

    public bool AutoFillEmptyList
    {
      get
      {
        return _autoFillEmptyList;
      }
      set
      {
        if (_autoFillEmptyList == value)
        {
          return;
        }
        _autoFillEmptyList = value;
        this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(AutoFillEmptyList)));

        if (this.Count == 0 && this.AutoFillEmptyList)
        {
          InitializeList();
        }
      }
    }

    protected override void InsertItem(int index, T item)
    {
      if (MaxCount == 0 ||
          Count < MaxCount)
      {
        base.InsertItem(index, item);
      }
    }


    protected override void RemoveItem(int index)
    {
      // Clear goes through ClearItems, not this method, so clearing does not trigger a refill.
      base.RemoveItem(index);

      if (this.Count == 0 && this.AutoFillEmptyList)
      {
        InitializeList();
      }
    }
  }
}

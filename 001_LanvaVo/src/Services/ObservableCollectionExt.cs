/*
 * Adds items one at a time through Add, so each raises its own change event and passes any insert
 * check.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LanvaVo.Services
{
    public static class ObservableCollectionExt
    {
        public static void AddRange<T>(this ObservableCollection<T> coll, IEnumerable<T> data)
        {
            foreach (var e in data)
            {
                coll.Add(e);
            }
        }
    }
}

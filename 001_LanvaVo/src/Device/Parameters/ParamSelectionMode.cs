/*
 * Turns a pair of optional flags, list and badge, into one selection-mode number and back, and
 * builds the choices for a mode selector. A null flag means that option is absent. When both flags
 * are null there is no selection mode, so both getters return null. SetSelectionMode writes only
 * the flags that are not null, so an absent option stays absent after a round trip.
 */
using LanvaVo.Device.Parameters;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace LanvaVo.Device.Parameters
{
    #region Ręczny wybór funkcji
    public class ParamSelectionMode
    {
        public static int? GetSelectionMode(bool? list, bool? badge)
        {
            if (!list.HasValue && !badge.HasValue)
            {
                return null;
            }
            // Badge takes priority: if both flags are true the mode is BADGE, and LIST is returned
            // only when badge is false or null.
            if (badge ?? false)
            {
                return (int)Selection.BADGE;
            }
            else
            {
                if (list ?? false)
                {
                    return (int)Selection.LIST;
                }
            }
            return (int)Selection.NONE;
        }

        /// <summary>
        /// A value matching neither option sets every present flag to false, which is how NONE is
        /// stored.
        /// </summary>
        public static void SetSelectionMode(int value, ref bool? list, ref bool? badge)
        {
            if (badge != null)
            {
                badge = value == (int)Selection.BADGE;
            }
            if (list != null)
            {
                list = value == (int)Selection.LIST;
            }
        }

        public static Dictionary<int, string> GetSelectionModeList(bool? list, bool? badge)
        {
            if (!list.HasValue && !badge.HasValue)
            {
                return null;
            }

            Dictionary<int, string> dictionary = new Dictionary<int, string>();
            // NONE is always offered once at least one option exists, followed by an entry for
            // each flag that is not null.
            dictionary[(int)Selection.NONE] = Resources.Lang.None;
            if (list != null)
            {
                dictionary[(int)Selection.LIST] = Resources.Lang.List;
            }
            if (badge != null)
            {
                dictionary[(int)Selection.BADGE] = Resources.Lang.Badge;
            }
            return dictionary;
        }
    }
    #endregion Ręczny wybór funkcji
}

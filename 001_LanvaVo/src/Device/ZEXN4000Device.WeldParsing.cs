/*
 * Converts every entry of a SerializableStruct into a weld object through WeldsParser, using this
 * device's brand, model and software version. Welds that parse are returned in order, and failures
 * are counted in _parseErrors.
 */
namespace LanvaVo.Device
{
    using Tools.Parsers;
    using Services;
    using System;
    using System.Collections.ObjectModel;

    public partial class ZEXN4000Device : DeviceBase    {
        /// <summary>
        /// Metoda parsująca zgrzewy
        /// </summary>
        /// <param name="bs"> Klasa zawierająca zgrzewy </param>
        /// <returns> Sparsowane zgrzewy z data kolekcji </returns>
        private ObservableCollection<dynamic> ParseWelds(SerializableStruct bs)
        {
            ObservableCollection<dynamic> welds = new ObservableCollection<dynamic>();
            
            // Reset per call, so the count covers only this batch: 5 entries with 2 failures leave
            // it at 2.
            _parseErrors = 0;
            foreach (var serializedData in bs.Data)
            {
                try
                {
                    dynamic weld = New.Weld();

                    // A failed cast of Value to SerializableStruct throws and is counted by the
                    // catch, not aborting the loop.
                    if (WeldsParser<SerializableStruct>.TryParse((SerializableStruct)serializedData.Value, DeviceType.DeviceBrand, DeviceType.DeviceModel, SoftwareVersion, dateTimeParser, ref weld))
                    {
                        welds.Add(weld);
                    }
                    else
                    {
                        _parseErrors++;
                    }
                }
                catch (Exception e)
                {
                    // A bad entry is logged and counted, then the next entry is parsed.
                    Console.WriteLine(e);
                    _parseErrors++;
                }
            }
            
            return welds;
        }
    }
}

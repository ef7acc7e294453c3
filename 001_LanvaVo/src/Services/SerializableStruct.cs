/*
 * Holds a list of values tagged by a one-byte ID and finds them by the first entry whose header ID
 * matches. Values are stored as object, so each read unboxes or casts to the requested type and
 * throws if the type differs; TryGetData turns that exception into false. Cast rebuilds a DateTime
 * from IDs 1 to 6.
 */
namespace LanvaVo.Services
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Serialization;

    public class DataSerialized
    {
        public DataHeader Header { get; set; }
        public object Value { get; set; }

        public T Cast<T>()
        {
            // Unboxing needs the exact stored type: a boxed byte read as int throws
            // InvalidCastException.
            return (T)Value;
        }

    }

    public class SerializableStruct
    {
        public DataHeader Header { get; set; }

        public ObservableCollection<DataSerialized> Data { get; set; }

        public SerializableStruct()
        {
            Data = new ObservableCollection<DataSerialized>();
        }

        public bool ExistsID(byte id)
        {
            return Data.FirstOrDefault(d => d.Header.ID == id) != null;
        }

        public T GetData<T>(byte id)
        {
            var dataElement = Data.FirstOrDefault(d => d.Header.ID == id);

            return dataElement != null ? (T)dataElement.Value : default;
        }

        /// <summary>
        /// Leaves value unchanged when the ID is absent.
        /// </summary>
        public bool GetData<T>(ref T value, byte id)
        {
            var dataElement = Data.FirstOrDefault(d => d.Header.ID == id);

            if(dataElement != null)
            {
                value = (T)dataElement.Value;
                return true;
            }

            return false;
        }

        public bool TryGetData<T>(ref T value, byte id)
        {
            try
            {
                return GetData(ref value, id);
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Metoda rzutująca SerializableStruct na typ T
        /// </summary>
        /// <typeparam name="T">Docelowy typ</typeparam>
        /// <returns></returns>
        public T Cast<T>()
        {
            if(typeof(T) == typeof(System.DateTime))
            {
                try
                {
                    // IDs 1 to 6 hold year (ushort), month, day, hour, minute and second. A
                    // missing ID reads as 0, so a missing month makes the constructor throw.
                    return (T)(object)new System.DateTime(GetData<ushort>((byte)1), GetData<byte>((byte)2), GetData<byte>((byte)3),
                    GetData<byte>((byte)4), GetData<byte>((byte)5), GetData<byte>((byte)6));
                }
                catch (System.Exception)
                {
                    // Any bad or missing part yields the default DateTime, 1 January 0001.
                    return (T)(object)new System.DateTime();
                }
            }
            else
            {
                throw new System.Exception("Określone rzutowanie jest niepoprawne!");
            }
        }

       

    }
}

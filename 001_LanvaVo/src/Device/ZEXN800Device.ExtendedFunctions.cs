/*
 * Builds binary payloads and sends them to a connected device over the shared Connection, and logs
 * changes to the device name or serial as user activity. Each device operation wraps its stream
 * work in Connection.SendData together with a numeric code. Text and traceability data are first
 * written into a MemoryStream as a header of counts and lengths followed by the variable-length
 * bodies. They are then streamed in small length-prefixed chunks, with one byte read from the
 * device per chunk. WriteTexts calls ConvertTexts first because it reads the _memoryStream that
 * ConvertTexts fills.
 */
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using LanvaVo.View;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanvaVo.Device
{
    public partial class ZEXN800Device : DeviceBase, ITextDevice, IProgressAction
    {
        #region Application functions
        /// <summary>
        /// Rebuilds the saved serial text from _savedSettings with the same formatter, so it
        /// compares directly with SerialNumber.Text. On a mismatch it logs the old serial and
        /// model, then appends only the parts that changed. It then copies the current values into
        /// _savedSettings, so the same change is not logged a second time.
        /// </summary>
        private void SpyReport()
        {
            var serial = WelderSerialNumber.ToString((int)_savedSettings.Number, _savedSettings.ProductionDate.Year, _savedSettings.Format);
            if (_savedSettings.Name != Name || serial != SerialNumber.Text)
            {
                string content = $"Device {DeviceType.DeviceBrand} sn: {serial} model: {_savedSettings.Name} changed";
                if (serial != SerialNumber.Text) content += " sn to: " + SerialNumber.Text;
                if (_savedSettings.Name != Name) content += " model to: " + Name;
                Services.RemoteFunctions.Current.AddUserActivity(content);
                _savedSettings.Name = Name;
                _savedSettings.Number = SerialNumber.Number;
                _savedSettings.ProductionDate = SerialNumber.ManufactureDate;
                _savedSettings.Format = SerialNumber.Format;
            }
        }
        #endregion

        #region Device functions
        /// <summary>
        /// Serializes with offset 0 inside the code 58 transfer and reads one byte before the
        /// transfer returns. Afterwards the serial input buffer is discarded, so leftover bytes do
        /// not reach later reads, and only then are weld properties adjusted.
        /// </summary>
        private void WyslijZestaw()
        {
            Connection.SendData(() =>
            {
                var serializer = new BinarySerializer(Connection.Stream);
                ZestawSerialize(serializer, 0);
                Connection.Stream.ReadByte();
            }, 58);
            Connection.Usart.DiscardInBuffer();
            AdjustWeldProperties();
        }

        private void WyslijParametryGlobalne()
        {
            Connection.SendData(() =>
            {
                var serializer = new BinarySerializer(Connection.Stream);
                SettingsGlobalSerialize(serializer, 0);
            }, 53);
        }
        #endregion

        #region Extended functions

        /// <summary>
        /// The layout is a language-count byte and a text-count short, then each text's ID and body
        /// length as shorts, then all bodies in the same order. Last come a ushort count of LCD
        /// conversions and a Unicode ushort plus LCD byte for each one. The headers come first so
        /// every body length is known before its bytes.
        /// </summary>
        private void ConvertTexts()
        {
            var mem = new System.IO.MemoryStream();
            _memoryStream = mem;
            mem.WriteByte((byte)TextsResource.Languages.Count); //liczba języków
            mem.WriteShort((short)TextsResource.Texts.Count);

            var bs = new List<byte[]>();
            foreach (var txt in TextsResource.Texts)
            {
                mem.WriteShort((short)txt.ID);
                var b = txt.Serialize(TextsResource.Languages, TextsResource.LCDConversions);
                mem.WriteShort((short)b.Length);

                bs.Add(b);
            }

            foreach (var buf in bs)
            {
                mem.Write(buf, 0, buf.Length);
            }

            var convs = TextsResource.LCDConversions;

            mem.WriteUint16((ushort)convs.Count());
            foreach (var conv in convs)
            {
                mem.WriteUint16(conv.Unicode);
                mem.WriteByte(conv.LCD);
            }
        }

        public void WriteTexts()
        {
            TextsErrorMessage = null;
            ConvertTexts();
            var mem = _memoryStream;

            // Payloads over 23000 bytes are not sent; only TextsErrorMessage is set.
            if (mem.Length > 23000)
            {
                TextsErrorMessage = "Ilość języków poza zakresem!";
                return;
            }

            Connection.SendData(() =>
            {
                mem.Position = 0;
                ProgressAction?.Invoke(0);
                // Each round waits for one byte from the device, then sends a length byte followed
                // by up to 10 bytes. A short chunk ends the loop. For example, 25 bytes go out as
                // 10, 10 and 5. If the length is an exact multiple of 10, a final round sends
                // length 0.
                while (true)
                {
                    Connection.Stream.ReadByte();

                    var buf = new byte[10];
                    var n = mem.Read(buf, 0, 10);
                    Connection.Stream.WriteByte((byte)n);
                    Connection.Stream.Write(buf, 0, n);
                    ProgressAction?.Invoke((int)(100 * mem.Position / mem.Length));
                    if (n < 10) break;
                }
                ProgressAction?.Invoke(100);
            }, 209);
        }

        public void WriteTraceability()
        {
            // With no manufacturers, nothing is built or sent.
            if (TraceabilityDataBase.Manufacturers.Count > 0)
            {
                var mem = new System.IO.MemoryStream();

                var bs = new List<byte[]>();
                mem.WriteUint16((ushort)TraceabilityDataBase.Manufacturers.Count);
                foreach (var m in TraceabilityDataBase.Manufacturers)
                {
                    var codeBytes = System.Text.Encoding.ASCII.GetBytes(m.Code);
                    // Names are cut to 35 characters. In UTF-16 that is at most 70 bytes, which
                    // fits the single length byte written below. A null name is sent as empty.
                    var name = m.Name?.Length > 35 ? m.Name?.Substring(0, 35) : m.Name;
                    var nameBytes = System.Text.Encoding.Unicode.GetBytes(name ?? "");
                    bs.Add(nameBytes);
                    mem.Write(codeBytes, 0, 2);
                    mem.Write(codeBytes, 0, 2);
                    mem.WriteByte((byte)nameBytes.Length);
                }
                foreach (var buf in bs)
                {
                    mem.Write(buf, 0, buf.Length);
                }

                Connection.SendData(() =>
                {
                    mem.Seek(0, System.IO.SeekOrigin.Begin);
                    var buf = new byte[20];
                    int n = 0;
                    // Unlike WriteTexts, each 20-byte chunk is sent before a byte is read back. A
                    // zero length byte after the loop ends the transfer.
                    while ((n = mem.Read(buf, 0, 20)) > 0)
                    {
                        Connection.Stream.WriteByte((byte)n);
                        Connection.Stream.Write(buf, 0, n);

                        Connection.Stream.ReadByte();
                    }
                    Connection.Stream.WriteByte(0);

                }, 60);
            }
        }

        public virtual void FormatPamieciZgrzewow()
        {
            Connection.SendData(() =>
            {
                Connection.Stream.WriteByte(1);
                Connection.Stream.ReadByte();
            }, 206);

            // The method blocks for one second after the code 206 transfer before returning to the
            // caller.
            System.Threading.Thread.Sleep(1000);
        }

        #endregion
    }
}

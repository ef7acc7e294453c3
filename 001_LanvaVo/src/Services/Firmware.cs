/*
 * Holds the inputs of a firmware package (version, device brand, flash image, include flags and
 * source paths) and writes them to a caller's stream. Every setter raises PropertyChanged only
 * when the stored value changes, so bound views see one event per real edit. SaveAsync chooses the
 * format by brand. ZEXNv4 gets an encrypted DFU container made of a partition table and data
 * packets. Every other brand gets a nested tagged structure written through BinarySerializer. Both
 * writers run via Task.Run and read the property values current when they execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using LanvaVo.Device.ZEXNv4;
using LanvaVo.View;
using Newtonsoft.Json;
using System.Text;
using System.IO;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LanvaVo.Annotations;

namespace LanvaVo.Services
{
    public class Firmware : INotifyPropertyChanged
    {
        private EmbeddedVersion _version;
        private DeviceBrand _deviceBrand;
        private FlashFile _flash;
        private bool _includeOpenedScreens;
        private bool _includeOpenedTexts;
        private string _programPath;
        private List<string> _textsPath;
        private List<string> _screensPath;
        private bool _wrongTexts;
        private bool _wrongScreens;

        public EmbeddedVersion Version
        {
            get => _version;
            set
            {
                if (Equals(_version, value)) return;
                _version = value;
                OnPropertyChanged();
            }
        }

        public DeviceBrand DeviceBrand
        {
            get => _deviceBrand;
            set
            {
                if (_deviceBrand == value) return;
                _deviceBrand = value;
                OnPropertyChanged();
            }
        }

        public FlashFile Flash
        {
            get => _flash;
            set
            {
                if (Equals(_flash, value)) return;
                _flash = value;
                OnPropertyChanged();
            }
        }

        public bool IncludeOpenedScreens
        {
            get => _includeOpenedScreens;
            set
            {
                if (_includeOpenedScreens == value) return;
                _includeOpenedScreens = value;
                OnPropertyChanged();
            }
        }

        public bool IncludeOpenedTexts
        {
            get => _includeOpenedTexts;
            set
            {
                if (_includeOpenedTexts == value) return;
                _includeOpenedTexts = value;
                OnPropertyChanged();
            }
        }

        public string ProgramPath
        {
            get => _programPath;
            set
            {
                if (string.Equals(_programPath, value)) return;
                _programPath = value;
                OnPropertyChanged();
            }
        }

        public List<string> TextsPath
        {
            get => _textsPath;
            set
            {
                // For List<string>, Equals compares references, so editing the current list in
                // place raises no event. Assign a new list to notify.
                if (Equals(_textsPath, value)) return;
                _textsPath = value;
                OnPropertyChanged();
            }
        }

        public List<string> ScreensPath
        {
            get => _screensPath;
            set
            {
                if (Equals(_screensPath, value)) return;
                _screensPath = value;
                OnPropertyChanged();
            }
        }

        public bool WrongTexts
        {
            get => _wrongTexts;
            set
            {
                if (_wrongTexts == value) return;
                _wrongTexts = value;
                OnPropertyChanged();
            }
        }

        public bool WrongScreens
        {
            get => _wrongScreens;
            set
            {
                if (_wrongScreens == value) return;
                _wrongScreens = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// With these defaults a fresh instance is UHEN25 and saves through SaveBinarySerializer
        /// until DeviceBrand is set to ZEXNv4. Flash starts empty with 256-byte pages.
        /// </summary>
        public Firmware()
        {
            Flash = new FlashFile();
            DeviceBrand = DeviceBrand.UHEN25;
            Version = new EmbeddedVersion();
        }

        /// <summary>
        /// The returned task writes to the stream on a worker thread. The caller owns the stream
        /// and must keep it open until the task completes.
        /// </summary>
        public Task SaveAsync(Stream stream)
        {
            return DeviceBrand != DeviceBrand.ZEXNv4 ? SaveBinarySerializer(stream) : SavePartitionTable(stream);
        }

        private DfuPacket GetFirmwarePacket()
        {
            // The header brand is fixed to ZEXNv4 instead of being read from DeviceBrand. This
            // matches the only caller, SavePartitionTable, which is reached only for ZEXNv4.
            var firm = new DfuFirmware()
            {
                Header = new DfuFirmwareHeader() { DeviceBrand = DeviceBrand.ZEXNv4, Version = Version },
                Flash = Flash
            };
            var firmdata = firm.Serialize();

            // DataSize and DataCrc (StmCRC32 seeded with uint.MaxValue) both describe firmdata, so
            // the table entry and the payload must come from the same array.
            return new DfuPacket()
            {
                Item = new DfuPartitionTableItem()
                {
                    DataType = DfuDataType.Firmware,
                    DataSize = firmdata.Length,
                    DataCrc = StmCRC32.Calculate(firmdata, uint.MaxValue)
                },
                Data = firmdata
            };
        }

        /// <summary>
        /// Writes obj as JSON, leaving out null-valued members, and returns the UTF-8 bytes.
        /// GetBytes adds no byte-order mark.
        /// </summary>
        private byte[] SerializeJson<T>(T obj)
        {
            var json = new JsonSerializer { NullValueHandling = NullValueHandling.Ignore };

            var sw = new StringWriter();
            json.Serialize(sw, obj);
            string rawData = sw.ToString();

            return Encoding.UTF8.GetBytes(rawData);
        }

        private DfuPacket GetTranslationsPacket()
        {
            // The texts loaded in TekstyPage become the device's TextsResource. Each object
            // GetTranslations returns becomes one JSON item.
            var dev = new ZEXNv4Device() { TextsResource = TekstyPage.GetTexts };
            var tranlations = dev.GetTranslations();

            var trans = new DfuTranslations()
            {
                Items = tranlations.Select(t => SerializeJson(t))
            };

            var packet = trans.Serialize();

            return new DfuPacket()
            {
                Item = new DfuPartitionTableItem()
                {
                    DataType = DfuDataType.Translations,
                    DataSize = packet.Length,
                    DataCrc = StmCRC32.Calculate(packet, uint.MaxValue)
                },
                Data = packet
            };
        }

        private Task SavePartitionTable(Stream str)
        {
            return Task.Run(() =>
            {
                var stream = new MemoryStream();
                // Firmware is always the first packet, and translations follow only when
                // IncludeOpenedTexts is set. IncludeOpenedScreens has no effect on this format.
                var packets = new List<DfuPacket>();

                packets.Add(GetFirmwarePacket());
                if (IncludeOpenedTexts) packets.Add(GetTranslationsPacket());

                var tbl = new DfuPartitionTable().Initialize();

                // Count is cast to byte and must not exceed the 10 slots from Initialize. Here it
                // is 1 or 2.
                tbl.Header = new DfuPartitionTableHeader()
                {
                    Count = (byte)packets.Count,
                    Version = 1
                };

                // Slot i describes packets[i], and the payloads below are appended in the same
                // order right after the table.
                for (var i = 0; i < packets.Count; i++)
                {
                    tbl.Items[i] = packets[i].Item;
                }

                var tablebytes = tbl.Serialize();

                stream.Write(tablebytes);

                foreach (var packet in packets)
                {
                    stream.Write(packet.Data);
                }

                // The whole buffer, table and payloads together, is encrypted before anything
                // reaches str, so nothing is written if an earlier step throws.
                var cryptedData = new ChaCha20().Encrypt(stream.ToArray());
                str.Write(cryptedData);
            });
        }

        private Task SaveBinarySerializer(Stream stream)
        {
            return Task.Run(() =>
            {
                // Each WriteBeginStruct(id) is closed by a matching WriteEndData. The braces only
                // mirror that nesting and must stay paired with the calls.
                var ser = new BinarySerializer(stream);

                // Layout: struct 0 wraps struct 1 (brand and version), then optional struct 2
                // (flash pages), struct 3 (screens) and struct 4 (texts).
                ser.WriteBeginStruct(0);
                {
                    ser.WriteBeginStruct(1);
                    {
                        // The brand is a single byte here, while DfuFirmwareHeader writes it as 32
                        // bits. Version.Build is not written in this format.
                        ser.WriteDataU8(1, (byte)DeviceBrand);

                        ser.WriteBeginStruct(2);
                        {
                            ser.WriteDataU8(1, (byte)Version.Major);
                            ser.WriteDataU8(2, (byte)Version.Minor);
                            ser.WriteDataU8(3, (byte)Version.Patch);
                        }
                        ser.WriteEndData();
                    }
                    ser.WriteEndData();

                    // Pages come from FlashFile.Page, which pads the last page with 0xFF. The page
                    // count is cut to 16 bits by the cast.
                    if (Flash.Length > 0)
                    {
                        ser.WriteBeginStruct(2);
                        {
                            ser.WriteDataU16(1, (ushort)Flash.PagesCount);
                            for (int i = 0; i < Flash.PagesCount; i++)
                            {
                                ser.WriteDataU8Array(0, Flash.Page(i));
                            }
                        }
                        ser.WriteEndData();
                    }

                    if (IncludeOpenedScreens)
                    {
                        // This one buffer is reused for every chunk, so the bytes past each read
                        // are zeroed. Otherwise a short final chunk would carry bytes left from
                        // the previous one.
                        byte[] pageData = new byte[256];

                        var screenStream = EkranyPage.Serialize(EkranyPage.TableItemVersion.Long);
                        ser.WriteBeginStruct(3);
                        {
                            // The page count is the length rounded up to whole 256-byte pages; for
                            // example, 600 bytes gives 2 + 1 = 3 pages.
                            ser.WriteDataU16(1, (ushort)((screenStream.Length / 256) + ((screenStream.Length % 256) > 0 ? 1 : 0)));
                            screenStream.Position = 0;
                            while (screenStream.Position < screenStream.Length)
                            {
                                int count = screenStream.Read(pageData, 0, 256);
                                // Clears indexes count through 255. When count is 256 the range is
                                // empty.
                                Parallel.For(count, 256, i => pageData[i] = 0);
                                ser.WriteDataU8Array(0, pageData);
                            }
                        }
                        ser.WriteEndData();
                    }

                    if (IncludeOpenedTexts)
                    {
                        // Texts go out as one byte array in field 1, with no paging.
                        var textStream = TekstyPage.Serialize();

                        ser.WriteBeginStruct(4);
                        {
                            ser.WriteDataU8Array(1, textStream.ToArray());
                        }
                        ser.WriteEndData();
                    }
                }
                ser.WriteEndData();
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

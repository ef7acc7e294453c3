using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using LanvaVo.Device.Parameters;
using LanvaVo.Device.ZEXNv4;
using LanvaVo.Services;
using LanvaVo.View;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LanvaVo.Tests
{
    /// <summary>
    /// What the device links and files rest on: the tagged binary format, stream helpers, the
    /// framed and JSON protocols, traceability codes, flash and firmware files, and the user's roles.
    /// Under Mono, what calls a WPF dispatcher overload (weld-file brand detection) cannot run, so
    /// that path is not here.
    /// </summary>
    public class ServicesTests
    {
        #region BinarySerializer

        [Theory]
        [InlineData(DataType.U8, (byte)200)]
        [InlineData(DataType.U16, (ushort)0xBEEF)]
        [InlineData(DataType.U32, 0xDEADBEEFu)]
        [InlineData(DataType.S8, (sbyte)-5)]
        [InlineData(DataType.S16, (short)-1234)]
        [InlineData(DataType.S32, -123456789)]
        [InlineData(DataType.BOOL, true)]
        [InlineData(DataType.DOUBLE, 1.5)]
        [InlineData(DataType.STRING_ACSI, "ZEXN 800")]
        [InlineData(DataType.STRING_UNICODE, "Zgrzewarka ąę")]
        [InlineData(DataType.DOUBLE_PC, 0.1)]
        [InlineData(DataType.ARRAY, new byte[] { 1, 2, 254, 255 })]
        [InlineData(DataType.STRUCT, (byte)7)]
        public async Task EachDataTypeRoundTripsInsideAStruct(DataType type, object value)
        {
            var stream = new MemoryStream();
            var ser = new BinarySerializer(stream) { UseDelays = false };
            ser.WriteBeginStruct(0);
            switch (type)
            {
                case DataType.U8: ser.WriteData(1, (byte)value); break;
                case DataType.U16: ser.WriteData(1, (ushort)value); break;
                case DataType.U32: ser.WriteData(1, (uint)value); break;
                case DataType.S8: ser.WriteData(1, (sbyte)value); break;
                case DataType.S16: ser.WriteData(1, (short)value); break;
                case DataType.S32: ser.WriteHeader(DataType.S32, 1); stream.WriteInt32((int)value); break;
                case DataType.BOOL: ser.WriteData(1, (bool)value); break;
                case DataType.DOUBLE: ser.WriteData(1, (double)value); break;
                case DataType.STRING_ACSI: ser.WriteDataStringACSII(1, (string)value); break;
                case DataType.STRING_UNICODE: ser.WriteDataStringUNICODE(1, (string)value); break;
                case DataType.DOUBLE_PC: ser.WriteDataDoublePC(1, (double)value); break;
                case DataType.ARRAY: ser.WriteDataU8Array(1, (byte[])value); break;
                case DataType.STRUCT: ser.WriteBeginStruct(1); ser.WriteDataU8(2, (byte)value); ser.WriteEndData(); break;
            }
            // A field after the value shows the reader consumed exactly the value's bytes.
            ser.WriteDataU8(3, 0x5A);
            ser.WriteEndData();

            stream.Position = 0;
            var read = BinarySerializer.Deserialize(stream);

            Assert.Equal(DataType.STRUCT, read.Header.Type);
            Assert.Equal(type, read.Data[0].Header.Type);
            Assert.Equal(1, read.Data[0].Header.ID);
            if (type == DataType.STRUCT)
                Assert.Equal(value, ((SerializableStruct)read.Data[0].Value).GetData<byte>(2));
            else
                Assert.Equal(value, read.Data[0].Value);
            Assert.Equal((byte)0x5A, read.GetData<byte>(3));
            Assert.Equal(stream.Length, stream.Position);

            // The task form ends only once the whole struct is read.
            stream.Position = 0;
            read = await BinarySerializer.DeserializeAsync(stream);
            Assert.Equal(2, read.Data.Count);
            Assert.Equal((byte)0x5A, read.GetData<byte>(3));
        }

        /// <summary>
        /// A text longer than its one-byte length prefix can count is cut to fit, so the field
        /// after it still reads.
        /// </summary>
        [Fact]
        public void TextsLongerThanTheirLengthPrefixAreCutAndTheNextFieldStillReads()
        {
            var stream = new MemoryStream();
            var ser = new BinarySerializer(stream) { UseDelays = false };
            ser.WriteBeginStruct(0);
            ser.WriteDataStringACSII(1, new string('a', 300));
            ser.WriteDataStringUNICODE(2, new string('ą', 200));
            ser.WriteDataU8(3, 0x5A);
            ser.WriteEndData();

            stream.Position = 0;
            var read = BinarySerializer.Deserialize(stream);

            Assert.Equal(new string('a', 255), read.GetData<string>(1));
            Assert.Equal(new string('ą', 127), read.GetData<string>(2));
            Assert.Equal((byte)0x5A, read.GetData<byte>(3));
        }

        #endregion

        #region StreamExtensions

        [Fact]
        public void IntegersAreLittleEndianAndReadUint32IsSigned()
        {
            var stream = new MemoryStream();
            stream.WriteUint16(0x1234);
            stream.WriteUint32(0x11223344);
            stream.WriteShort(-2);
            stream.WriteInt32(-1);
            Assert.Equal(new byte[] { 0x34, 0x12, 0x44, 0x33, 0x22, 0x11, 0xFE, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, stream.ToArray());

            stream.Position = 0;
            Assert.Equal(0x1234, stream.ReadUint16());
            Assert.Equal(0x11223344, stream.ReadUint32());
            Assert.Equal(0xFFFE, stream.ReadUint16());
            Assert.Equal(-1, stream.ReadUint32());
            // Past the end ReadBuff stores -1 as 0xFF.
            Assert.Equal(new byte[] { 0xFF, 0xFF }, stream.ReadBuff(2));
        }

        [Fact]
        public void DateTimeAndLengthPrefixedStringsRoundTrip()
        {
            var date = new DateTime(2024, 2, 29, 23, 59, 58, 123);
            var stream = new MemoryStream();
            stream.WriteDateTime(date);
            stream.WriteByte(3);
            stream.Write(Encoding.ASCII.GetBytes("abc"));
            var text = Encoding.UTF8.GetBytes("Łódź");
            stream.Write(new byte[] { (byte)text.Length, 0 });
            stream.Write(text);

            stream.Position = 0;
            Assert.Equal(date, stream.ReadDateTime());
            Assert.Equal("abc", stream.ReadString());
            Assert.Equal("Łódź", stream.ReadString(2));

            stream = new MemoryStream(new byte[] { 10, 0, 0, 0, (byte)'x' });
            Assert.Throws<EndOfStreamException>(() => stream.ReadString(4));
        }

        #endregion

        #region EthProtocol

        private static readonly Type EthType = typeof(EthProtocol);

        private static object Header(uint type, uint id, uint packets, uint size)
        {
            var header = Activator.CreateInstance(EthType.GetNestedType("NcHeader", BindingFlags.NonPublic));
            foreach (var f in new[] { ("Id", (object)id), ("Packets", packets), ("DataSize", size) })
                header.GetType().GetField(f.Item1).SetValue(header, f.Item2);
            var typeField = header.GetType().GetField("Type");
            typeField.SetValue(header, Enum.ToObject(typeField.FieldType, type));
            return header;
        }

        private static object Call(string name, Type[] types, params object[] args)
        {
            return EthType.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static, null, types, null).Invoke(null, args);
        }

        [Fact]
        public void EthFramesAre20ByteHeadersWithTheStm32CrcOfTheirFirst16Bytes()
        {
            // The STM32 CRC unit gives 0xDF8A8A2B for the word 0x12345678.
            Assert.Equal(0xDF8A8A2Bu, Call("GetCRC", new[] { typeof(uint[]) }, new object[] { new[] { 0x12345678u } }));

            var header = Header(0, 3, 3, 1300);
            var headerType = header.GetType();
            uint crc = (uint)Call("GetCRC", new[] { headerType }, header);
            headerType.GetField("Crc").SetValue(header, crc);

            var serialize = EthType.GetMethod("SerializeValueType", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(headerType);
            var bytes = (byte[])serialize.Invoke(null, new[] { header });

            Assert.Equal(20, bytes.Length);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 3, 0, 0, 0, 3, 0, 0, 0, 0x14, 0x05, 0, 0 }, bytes.Take(16).ToArray());
            Assert.Equal(crc, BitConverter.ToUInt32(bytes, 16));
            Assert.Equal(crc, Call("GetCRC", new[] { typeof(uint[]) }, new object[] { new uint[] { 0, 3, 3, 1300 } }));

            var deserialize = EthType.GetMethod("DeserializeValueType", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(headerType);
            Assert.Equal(header, deserialize.Invoke(null, new object[] { bytes }));
        }

        #endregion

        #region JsonCommunication

        [Fact]
        public void JsonRequestCarriesEndpointParamsAndBodyAndReturnsTheReplyBody()
        {
            var peer = new ZEXNv4Tests.DevicePeer { Bodies = { ["welds"] = "{\"Value\":42}" } };

            Assert.True(new JsonCommunication(peer).Transmit<JObject, object>("welds", new { Index = 5 }, out var result, new List<string> { "all" }));
            Assert.Equal(42, (int)result["Value"]);
            Assert.Equal("{\"request\":{\"endpoint\":\"welds\",\"params\":[\"all\"]},\"body\":{\"Index\":5}}", peer.Requests[0].ToString(Formatting.None));

            // With no params and no body both keys are left out.
            Assert.True(new JsonCommunication(peer).Transmit("ping"));
            Assert.Equal("{\"request\":{\"endpoint\":\"ping\"}}", peer.Requests[1].ToString(Formatting.None));
        }

        [Fact]
        public void JsonFailureStatusThrowsFromTheValueForm()
        {
            var peer = new ZEXNv4Tests.DevicePeer { Failing = { "settings" }, Bodies = { ["settings"] = "1" } };

            var ex = Assert.Throws<JsonCommunicationException>(() => new JsonCommunication(peer).Transmit<int>("settings"));
            Assert.Equal(JsonResponseStatus.Error, ex.Header.Status);
        }

        #endregion

        #region Traceability

        private class TraceabilityData : ITraceabilityDataBase
        {
            public ICollection<ITraceabilityCompound> Compounds { get; set; } = new List<ITraceabilityCompound> { new Compound { Code = "C45", Name = "PE100 RC" } };
            public ICollection<ITraceabilityComponent> Components { get; set; } = new List<ITraceabilityComponent> { new Component { Code = "12", Name = "Kolano" } };
            public ICollection<ITraceabilityManufacturer> Manufacturers { get; set; } = new List<ITraceabilityManufacturer> { new Manufacturer { Code = "AB", Name = "Acme" } };
            public ICollection<ITraceabilityManufacturer> CustomManufacturers { get; set; } = new List<ITraceabilityManufacturer>();
        }

        [Theory]
        // Two diameters packed in base 31 (99 = 3*31+6: 25 and 50), names found in the data.
        [InlineData("01021209912345607703451239", "Acme", TypKodowaniaSrednicy.Dwie, false, "Kolano", 25, 50, 11.0, "PE100 RC")]
        // First digit 6: one diameter in centimetres; third digit 3: checksum flag; unknown codes stand for their names.
        [InlineData("6135340256543210142600000000000000000000", "AE", TypKodowaniaSrednicy.Jedna_Centymetry, true, null, 250, 0, 17.6, "Z00")]
        public void TraceabilityCodesDecodeAgainstTheData(string code, string producer, TypKodowaniaSrednicy coding, bool checksum,
            string component, double d1, double d2, double sdr, string element)
        {
            var container = new UnityContainer();
            container.RegisterInstance<ITraceabilityDataBase>(new TraceabilityData());
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));

            var data = new TraceabilityCode(TraceabilityElement.Ksztaltka) { Code = code }.Data;

            Assert.Equal(producer, data.ProducentNazwa);
            Assert.Equal(coding, data.KodowanieSrednicy);
            Assert.Equal(checksum, data.KodowanieSumyKontrolnej);
            Assert.Equal(component, data.RodzajElementuNazwa);
            Assert.Equal(new[] { d1, d2, sdr }, new[] { data.Srednica_1, data.Srednica_2, data.SDR });
            Assert.Equal(element, data.NazwaElementu);
            Assert.Equal(code.Substring(9, 6), data.NumerPartii);
            Assert.Equal(code.Substring(22, 3), $"{(int)data.Sklad}{(int)data.RodzajMaterialu}{(int)data.MRF}");

            // A code of another length keeps the last decoded data.
            var keep = new TraceabilityCode(TraceabilityElement.Element_I) { Code = code };
            keep.Code = code.Substring(1);
            Assert.Equal(producer, keep.Data.ProducentNazwa);
        }

        #endregion

        #region Files

        [Fact]
        public async Task ZexnV4FirmwareFileReadsBackAsItsPartitionTable()
        {
            var bin = Path.GetTempFileName() + ".bin";
            File.WriteAllBytes(bin, Enumerable.Range(0, 0x4000 + 10).Select(i => (byte)(i * 7)).ToArray());
            var firmware = new Firmware { DeviceBrand = DeviceBrand.ZEXNv4, Version = new EmbeddedVersion { Major = 4, Minor = 2, Patch = 1, Build = 9 } };
            firmware.Flash.LoadFile(bin);
            File.Delete(bin);

            var stream = new MemoryStream();
            await firmware.SaveAsync(stream);
            var plain = new MemoryStream(new ChaCha20().Decrypt(stream.ToArray()));

            // Header (count, version), ten 12-byte items, then the CRC of all that.
            var table = plain.ReadBuff(2 + 10 * 12);
            Assert.Equal(new byte[] { 1, 1 }, table.Take(2).ToArray());
            Assert.Equal(StmCRC32Of(table), (uint)plain.ReadUint32());
            Assert.Equal(1, BitConverter.ToInt32(table, 2));
            int size = BitConverter.ToInt32(table, 6);
            var image = plain.ReadBuff(size);
            Assert.Equal(plain.Length, plain.Position);
            Assert.Equal(StmCRC32Of(image), BitConverter.ToUInt32(table, 10));

            // The image: version bytes, brand, then the flash after the 16 KiB boot loader, padded to a page.
            Assert.Equal(8 + 256, size);
            Assert.Equal(new byte[] { 4, 2, 1, 9, 54, 0, 0, 0 }, image.Take(8).ToArray());
            Assert.Equal(firmware.Flash.Data.Skip(0x4000), image.Skip(8));
        }

        [Fact]
        public async Task ZexnV4FirmwareFileWithTheOpenedTextsCarriesThemAfterTheFirmware()
        {
            TestContainer.Create();
            // The texts page is a WPF control: made without its constructor, holding the texts a user opened.
            var page = (TekstyPage)FormatterServices.GetUninitializedObject(typeof(TekstyPage));
            var text = new LangItem { ID = 5 };
            text["PL"] = "Zgrzewanie";
            text["EN"] = "Welding";
            page.Texts = new TextsResource { Languages = { "PL", "EN" }, Texts = { text } };
            typeof(TekstyPage).GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, page);
            var firmware = new Firmware { DeviceBrand = DeviceBrand.ZEXNv4, IncludeOpenedTexts = true };

            var stream = new MemoryStream();
            await firmware.SaveAsync(stream);
            var plain = new MemoryStream(new ChaCha20().Decrypt(stream.ToArray()));

            // Two items: the firmware, then the translations (type 2).
            var table = plain.ReadBuff(2 + 10 * 12);
            plain.ReadUint32();
            Assert.Equal(2, table[0]);
            Assert.Equal(2, BitConverter.ToInt32(table, 14));
            plain.ReadBuff(BitConverter.ToInt32(table, 6));
            var packet = plain.ReadBuff(BitConverter.ToInt32(table, 18));
            Assert.Equal(plain.Length, plain.Position);
            Assert.Equal(StmCRC32Of(packet), BitConverter.ToUInt32(table, 22));

            // A language count and each language's length, then each language's texts as JSON.
            int pl = BitConverter.ToInt32(packet, 4), en = BitConverter.ToInt32(packet, 8);
            Assert.Equal(2, BitConverter.ToInt32(packet, 0));
            Assert.Equal("{\"Language\":{\"Index\":0,\"Name\":\"PL\"},\"Texts\":[{\"I\":5,\"T\":\"Zgrzewanie\"}]}", Encoding.UTF8.GetString(packet, 12, pl));
            Assert.Contains("\"T\":\"Welding\"", Encoding.UTF8.GetString(packet, 12 + pl, en));
        }

        /// <summary>
        /// The STM32 CRC as the device computes it: words little-endian, tail zero-padded.
        /// </summary>
        private static uint StmCRC32Of(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            var padded = data.Concat(new byte[(4 - data.Length % 4) % 4]).ToArray();
            for (int i = 0; i < padded.Length; i += 4)
            {
                crc ^= BitConverter.ToUInt32(padded, i);
                for (int b = 0; b < 32; b++)
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
            }
            return crc;
        }

        [Fact]
        public void HexRecordsAreJoinedAndPaddedToWholePages()
        {
            var hex = Path.GetTempFileName() + ".hex";
            File.WriteAllLines(hex, new[] { ":0400000001020304F2", ":02000400AABB93", ":020000040000FA", ":00000001FF" });
            var flash = new FlashFile();
            flash.LoadFile(hex);

            Assert.Equal(256, flash.Length);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xAA, 0xBB, 0xFF }, flash.Data.Take(7).ToArray());
            File.Delete(hex);

            var bin = Path.GetTempFileName() + ".BIN";
            File.WriteAllBytes(bin, Enumerable.Range(0, 300).Select(i => (byte)i).ToArray());
            flash.LoadFile(bin);

            Assert.Equal(2, flash.PagesCount);
            Assert.Equal(512, flash.Length);
            Assert.Equal((byte)43, flash.Page(1)[43]);
            Assert.Equal((byte)0xFF, flash.Page(1)[44]);
            File.Delete(bin);
        }

        #endregion

        #region Users

        [Fact]
        public void VendorRolesCountOnlyWhileTheVendorIsNotBlocked()
        {
            var access = new AccessControl();
            Assert.Equal(AccessControlState.Unknown, access.State);
            Assert.False(access.ServiceMode || access.IsVendor || access.IsService || access.IsClient);

            access.AddRole("Vendor");
            access.AddRole("Vendor Service Mode");
            access.AddRole("Vendor Calibration Date");
            Assert.True(access.ServiceMode && access.CalibrationDate);

            access.AddRole("Service Blocked");
            Assert.False(access.IsVendor || access.ServiceMode || access.CalibrationDate);

            access.RemoveRole("Service Blocked");
            access.AddRole("Service Boosted");
            // Service staff have the service mode but not the vendor's calibration date.
            Assert.True(access.IsService && access.ServiceMode);
            Assert.False(access.CalibrationDate);
            Assert.Equal("Vendor, Vendor Service Mode, Vendor Calibration Date, Service Boosted", access.UserData.Roles);
        }

        /// <summary>
        /// With no answer from the back end, LoadData takes the user's roles from the stored ticket
        /// only while the ticket is still valid.
        /// </summary>
        [Theory]
        [InlineData(3600, true)]
        [InlineData(-60, false)]
        public void StoredTicketGivesTheRolesOnlyUntilItExpires(int secondsLeft, bool rolesGiven)
        {
            var container = new UnityContainer();
            // Built without its constructor, which asks the back end: no request leaves the machine.
            var remote = (RemoteFunctions)FormatterServices.GetUninitializedObject(typeof(RemoteFunctions));
            var uuid = Guid.NewGuid().ToString();
            // What GetSystemUuid reads from the machine on Windows.
            typeof(RemoteFunctions).GetProperty("UserUuid").SetValue(remote, uuid);
            container.RegisterInstance(remote);
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));

            var access = new AccessControl();
            Func<string, string, string, string> encrypt = (text, pass, iv) =>
                (string)typeof(AccessControl).GetMethod("EncryptString", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(access, new object[] { text, pass, iv });
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), stored = now - 7200, validUntil = now + secondsLeft;
            var raw = encrypt("{\"Name\":\"Jan\",\"Roles\":\"Service\"}", uuid.Replace("-", ""), $"{validUntil}".PadRight(16, '$'));
            var ticket = App.LocalApplicationDataDirectory + "\\" + uuid + ".json";
            File.WriteAllText(ticket, JsonConvert.SerializeObject(
                new { CurrentTime = stored, ValidUntil = validUntil, Ticket = encrypt(raw, $"{stored}".PadRight(32, '$'), $"{stored}".PadRight(16, '$')) }));

            access.LoadData();
            File.Delete(ticket);

            Assert.Equal(AccessControlState.ConnectionError, access.State);
            Assert.Equal(rolesGiven, access.IsService);
        }

        [Fact]
        public void RolesAndPermissionsStayInStep()
        {
            var user = JObject.Parse("{\"Roles\":\"Client, Vendor,Vendor Service Mode\"}").ToObject<UserData>();

            Assert.Equal(new[] { "Client", "Vendor", "Vendor Service Mode" }, user.Permissions);

            user.Permissions.Remove("Vendor");
            Assert.Equal("Client, Vendor Service Mode", user.Roles);

            var copy = (UserData)user.Clone();
            copy.Roles = "";
            Assert.Empty(copy.Permissions);
            Assert.Equal(2, user.Permissions.Count);
            Assert.DoesNotContain("Permissions", JsonConvert.SerializeObject(user));
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using LanvaVo.Device.ZEXNv4;
using LanvaVo.Services;
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LanvaVo.Tests
{
    /// <summary>
    /// The ZEXNv4 family's jobs through ZEXNv4Device and JsonCommunication, with the welder played
    /// by an in-memory IProtocol peer in place of EthProtocol on the serial cable.
    /// </summary>
    public class ZEXNv4Tests
    {
        /// <summary>
        /// Device end of the JSON channel: keeps every request and answers it with the body set
        /// for its endpoint; an endpoint listed in Failing gets a non-success status.
        /// </summary>
        internal class DevicePeer : IProtocol
        {
            public readonly Dictionary<string, string> Bodies = new Dictionary<string, string>();
            public readonly HashSet<string> Failing = new HashSet<string>();
            public readonly List<JObject> Requests = new List<JObject>();

            public bool Send(byte[] data)
            {
                Requests.Add(JObject.Parse(Encoding.UTF8.GetString(data)));
                return true;
            }

            public byte[] Read()
            {
                var endpoint = Endpoint(Requests.Last());
                var status = Failing.Contains(endpoint) ? JsonResponseStatus.Error : JsonResponseStatus.Success;
                var reply = new JObject { ["response"] = JObject.FromObject(new JsonResponseHeader { Status = status, Message = "" }) };
                if (Bodies.TryGetValue(endpoint, out var body))
                {
                    reply["body"] = JToken.Parse(body);
                }
                return Encoding.UTF8.GetBytes(reply.ToString());
            }

            public static string Endpoint(JObject request)
            {
                return (string)((JObject)request["request"]).GetValue("endpoint", StringComparison.OrdinalIgnoreCase);
            }

            public JToken Body(string endpoint)
            {
                return Requests.Last(r => Endpoint(r) == endpoint)["body"];
            }
        }

        const string SettingsBody = @"{
  ""Name"": ""ZEEN-800 PLUS"", ""Type"": 0, ""LockPIN"": 1,
  ""Owner"": { ""Names"": [ ""Owner One"", ""Owner Two"" ], ""Address"": ""Street 1"" },
  ""Manufacturer"": { ""Names"": [ ""Maker"", ""Maker Ltd"" ], ""Address"": ""Road 2"" },
  ""Operators"": [ { ""Name"": ""OP1"" }, { ""Name"": ""OP2"" } ], ""Constructions"": [ { ""Name"": ""SITE"" } ],
  ""ControlSpeed"": 1, ""Number"": 1234, ""Format"": ""{NF}/{RP:2}"",
  ""CalibDate"": ""2024-03-01T00:00:00"", ""CalibExpirDate"": ""2025-03-01T00:00:00"", ""ProductionDate"": ""2023-05-06T00:00:00"",
  ""WeldsRegistration"": true, ""TraceabilityRegistration"": true, ""Cooling"": false, ""CableLength"": 4.5,
  ""VoltageRange"": { ""Min"": 8, ""Max"": 48 }, ""CurrentRange"": { ""Min"": 0, ""Max"": 90 }, ""Gps"": 2,
  ""FittingTest"": true, ""ForcedFittingTest"": false, ""OutTempRange"": { ""Min"": -20, ""Max"": 50 },
  ""Corrections"": { ""InputVoltage"": { ""Multiply"": 1.0 }, ""OuputVoltage"": { ""Multiply"": 1.01 }, ""OutputCurrent"": { ""Multiply"": 0.99 },
    ""TempOutside"": { ""Multiply"": 0.51 }, ""TempTransformer"": { ""Multiply"": 0.5 } },
  ""Rights"": { ""Modes"": { ""Manual"": true, ""Scanner"": true, ""Barcode"": false, ""AsPrevious"": true },
    ""OperatorSelection"": true, ""OperatorBadge"": false, ""ConstructionSelection"": false, ""ConstructionBadge"": true,
    ""WeldingAfterCalibration"": true, ""CanEditDate"": false, ""CanEditTime"": true, ""Infotext"": true, ""OutputEnergy"": true,
    ""AskSupplyType"": true, ""AskAligner"": false, ""AskScraped"": true },
  ""InputPower"": { ""System"": 1, ""Voltage"": { ""Min"": 90, ""Max"": 130 }, ""Frequency"": { ""Min"": 45, ""Max"": 65 } }
}";

        internal const string WeldBody = @"{
  ""Number"": 17, ""ExecutionDate"": ""2024-06-07T08:09:10"", ""Operator"": { ""Name"": ""OP1"" }, ""Construction"": { ""Name"": ""SITE"" },
  ""Params"": { ""DimensionI"": 110, ""DimensionII"": 90, ""Fitting"": 2, ""CentratorUsed"": true, ""Scraped"": true, ""Input"": 0 },
  ""Measurements"": { ""InputVoltage"": 230.4, ""OutputVoltage"": 39.5, ""OutputCurrent"": 20.25, ""TempOutside"": 21.5,
    ""HeatingTime"": 95, ""CoolingTime"": 600, ""OutputEnergy"": 75.5 },
  ""BarcodeData"": { ""ManufacturerCode"": ""XY"" }, ""Supply"": 1, ""Callibration"": true,
  ""Location"": { ""Latitude"": 52.25, ""Longitude"": 21.0, ""Altitude"": 100.0, ""Source"": 1 },
  ""Infotext"": { ""Line1"": ""first"", ""Line2"": ""second"" }
}";

        /// <summary>
        /// As MainWindow.StartModule: the module builds the device and puts it on the connection.
        /// With a peer, the device's JSON channel runs over it instead of EthProtocol on the cable.
        /// </summary>
        internal static ZEXNv4Device Start(IUnityContainer c, DevicePeer peer)
        {
            var device = (ZEXNv4Device)c.Start(DeviceBrand.ZEXNv4);
            if (peer != null)
            {
                typeof(ZEXNv4Device).GetField("communication", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(device, new JsonCommunication(peer));
            }
            return device;
        }

        static string WeldWith(params WeldError[] errors)
        {
            var weld = JObject.Parse(WeldBody);
            weld["Errors"] = JArray.FromObject(errors);
            return weld.ToString();
        }

        static string ReadFile(string fileName)
        {
            return Encoding.UTF8.GetString(new ChaCha20().Decrypt(File.ReadAllBytes(fileName)));
        }

        [Fact]
        public void Zee4FileSavedAndOpenedAgainKeepsSettingsWeldsAndFirmware()
        {
            var peer = new DevicePeer();
            peer.Bodies["GetDeviceSettings"] = SettingsBody;
            peer.Bodies["GetWeld"] = WeldWith();
            var device = Start(TestContainer.Create(), peer);
            device.Execute(DeviceAction.ReadBasicParameters);
            device.RecordWelding.UsedSpace = 2;
            device.Execute(DeviceAction.DownloadWelds);
            device.SoftwareVersion = new Version(1, 2, 3, 4);
            var fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zee4");
            device.WeldsFile.FileName = fileName;
            device.Execute(DeviceAction.SaveWelds);

            // Opened through the handler the module hooks on ZgrzewyFileTools.
            var c = TestContainer.Create();
            var opened = Start(c, null);
            c.Resolve<ZgrzewyFileTools>().FileOpened(fileName);
            opened.WeldsFile.FileName = fileName + ".zee4";
            opened.Execute(DeviceAction.SaveWelds);

            Assert.Equal(new Version(1, 2, 3, 4), opened.SoftwareVersion);
            Assert.Equal(2, opened.WeldList.Count);
            Assert.Equal("Owner Two", opened.WelderOwner.Name2);
            Assert.Equal(ReadFile(fileName), ReadFile(fileName + ".zee4"));
            File.Delete(fileName);
            File.Delete(fileName + ".zee4");

            // A file that cannot be written is reported, not passed over as saved.
            opened.WeldsFile.FileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "welds.zee4");
            Assert.ThrowsAny<IOException>(() => opened.Execute(DeviceAction.SaveWelds));
        }

        [Fact]
        public void DeviceSettingsReadFromTheBodyGoBackAsTheSameBody()
        {
            var peer = new DevicePeer();
            peer.Bodies["GetDeviceSettings"] = SettingsBody;
            var device = Start(TestContainer.Create(), peer);

            device.Execute(DeviceAction.ReadBasicParameters);
            Assert.Equal(DeviceModel.ZEEN_800, device.DeviceType.DeviceModel);
            Assert.Equal(4.5, device.Cables.Length);
            Assert.Equal(49, device.Temperatures.OutsideCorrection, 3);
            device.Execute(DeviceAction.WriteBasicParameters);

            var sent = peer.Body("SetDeviceSettings");
            Assert.True(JToken.DeepEquals(JToken.Parse(SettingsBody), sent), sent.ToString());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WeldFromGetWeldBodyIsParsedWithItsErrorsAndLocation(bool withErrorsAndLocation)
        {
            var peer = new DevicePeer();
            var body = JObject.Parse(WeldWith(
                new WeldError { Stage = (ProcessStage)3, Error = (ProcessError)12, Level = ErrorLevel.ERROR },
                new WeldError { Stage = (ProcessStage)4, Error = (ProcessError)7, Level = (ErrorLevel)1 }));
            if (!withErrorsAndLocation)
            {
                body.Remove("Errors");
                body.Remove("Location");
                body.Remove("Infotext");
            }
            peer.Bodies["GetWeld"] = body.ToString();
            var device = Start(TestContainer.Create(), peer);
            device.RecordWelding.UsedSpace = 1;

            device.Execute(DeviceAction.DownloadWelds);

            IZEXNv4Weld weld = (dynamic)Assert.Single(device.WeldList);
            Assert.Equal(0, peer.Body("GetWeld").Value<int>("WeldIndex"));
            Assert.Equal("110/90", weld.Dn);
            Assert.Equal(TimeSpan.FromSeconds(95), weld.WeldingTime);
            Assert.Equal(withErrorsAndLocation ? 3 : 0, weld.ErrorCode);
            Assert.Equal(withErrorsAndLocation ? "3|12" : "+", weld.ErrorCodeText.ToString());
            Assert.Equal(withErrorsAndLocation, weld._HasError);
            Assert.Equal(withErrorsAndLocation, weld.Location.HasValue);
            Assert.Equal(withErrorsAndLocation, weld._HasDetails);
            if (withErrorsAndLocation)
            {
                Assert.Equal(52.25, weld.Location.Latitude.DecimalDegrees, 6);
                Assert.Equal(100.0, weld.Location.Altitude.Meters, 6);
                Assert.Equal("first\nsecond", weld.WeldDescription);
            }
        }

        [Fact]
        public void DeviceBuiltOnlyForAFirmwareExportKeepsTheConnectedDevicesWeldParser()
        {
            Start(TestContainer.Create(), null);
            var selector = WeldsParser.SelectParser;

            // As Firmware.GetTranslationsPacket does.
            new ZEXNv4Device();

            Assert.Same(selector, WeldsParser.SelectParser);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MeasurementsExchangeUpdatesOnlyOnSuccess(bool fail)
        {
            var peer = new DevicePeer();
            peer.Bodies["GetMeasurements"] = @"{ ""TempOutside"": 21.5, ""TempTransformer"": 30.0, ""Frequency"": 50.0,
                ""InputVoltage"": 230.0, ""OutputVoltage"": 39.5, ""OutputCurrent"": 20.0 }";
            if (fail)
            {
                peer.Failing.Add("GetMeasurements");
            }
            var device = Start(TestContainer.Create(), peer);

            device.Execute(DeviceAction.ReadMeasurements);

            var request = Assert.Single(peer.Requests);
            Assert.Equal("GetMeasurements", DevicePeer.Endpoint(request));
            Assert.Null(request["body"]);
            Assert.Equal(fail ? 0.0 : 790.0, device.WeldingPower.Power);
            Assert.Equal(fail ? 0.0 : 230.0, device.InputPower.Voltage);
        }

        /// <summary>
        /// The cyclic actions (measurements, keep-alive) run on the device's one-second timer; one
        /// that throws does not end the ticks.
        /// </summary>
        [Fact]
        public void TickActionsGoOnAfterOneThrows()
        {
            var device = Start(TestContainer.Create(), null);
            int ticks = 0;
            device.OnTimerTickActions += () =>
            {
                if (Interlocked.Increment(ref ticks) == 1) throw new InvalidOperationException();
            };

            Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref ticks) >= 2, 5000));
        }

        [Fact]
        public void StatisticsBucketsKeepTheirRangeAfterAnEmptyOne()
        {
            var peer = new DevicePeer();
            var empty = @"{ ""MinValue"": 0, ""Step"": 1, ""Items"": [] }";
            peer.Bodies["GetStatistics"] = @"{ ""InputVoltage"": { ""MinValue"": 180, ""Step"": 5, ""Items"": [
                { ""Count"": 1, ""FirstTimePoint"": ""2024-01-01T00:00:00"", ""LastTimePoint"": ""2024-01-02T00:00:00"" }, null,
                { ""Count"": 2, ""FirstTimePoint"": ""2024-02-01T00:00:00"", ""LastTimePoint"": ""2024-02-02T00:00:00"" } ] },
                ""OutputVoltage"": " + empty + @", ""OutputCurrent"": " + empty + @", ""TempTransformer"": " + empty + @",
                ""TempOutside"": " + empty + @", ""PowerOn"": " + empty + " }";
            var device = Start(TestContainer.Create(), peer);

            device.Execute(DeviceAction.ReadLog);

            Assert.Equal(new[] { "180-185:1", "190-195:2" }, device.Statistics.Items.Select(i => $"{i.MinValue}-{i.MaxValue}:{i.Count}"));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LanvaVo.Device;
using LanvaVo.Converters;
using LanvaVo.Device.Parameters;
using LanvaVo.MVVM;
using LanvaVo.View.FileOpen;
using Xunit;

namespace LanvaVo.Tests
{
    /// <summary>
    /// What the parameter controls and the file-open dialog leave to the program's own code: a
    /// spin of a calibration control runs a DeviceAction that queues one correction on the device
    /// for the next WriteCorrections; the brand/model choice for a .bin weld file.
    /// </summary>
    public class ViewsTests
    {
        static DeviceBase NewDevice(string family)
        {
            var c = TestContainer.Create();
            return (DeviceBase)c.Resolve(typeof(DeviceBase).Assembly.GetType("LanvaVo.Device." + family + "Device", true));
        }

        /// <summary>The queue counter a correction action feeds, and the property announced for the bindings.</summary>
        static int Queue(IDevice d, string part)
        {
            switch (part)
            {
                case "InputPower": return d.InputPower.VoltageCorrectionQueue;
                case "Temperatures.Outside": return d.Temperatures.OutsideCorrectionQueue;
                case "Temperatures.Transformer": return d.Temperatures.TransformerCorrectionQueue;
                case "WeldingPower.Voltage": return d.WeldingPower.VoltageCorrectionQueue;
                case "WeldingPower.Current": return d.WeldingPower.CurrentCorrectionQueue;
                default: throw new ArgumentException(part);
            }
        }

        /// <summary>
        /// Each spin step (either way) queues one correction on the part it belongs to and tells the
        /// bindings; the value itself comes through the up-down control's binding.
        /// </summary>
        [Theory]
        // InputPowerCalibration
        [InlineData("ZEXN800", DeviceAction.IncreaseInputVoltageCorrection, DeviceAction.DecreaseInputVoltageCorrection, "InputPower")]
        // Temperatures
        [InlineData("ZEXN4000", DeviceAction.IncreaseOutsideTemperatureCorrection, DeviceAction.DecreaseOutsideTemperatureCorrection, "Temperatures.Outside")]
        [InlineData("ZERN800", DeviceAction.IncreaseTransformerTemperatureCorrection, DeviceAction.DecreaseTransformerTemperatureCorrection, "Temperatures.Transformer")]
        // WeldingPowerCalibration
        [InlineData("ZEXN800", DeviceAction.IncreaseWeldingVoltageCorrection, DeviceAction.DecreaseWeldingVoltageCorrection, "WeldingPower.Voltage")]
        [InlineData("ZEXN4000", DeviceAction.IncreaseWeldingCurrentCorrection, DeviceAction.DecreaseWeldingCurrentCorrection, "WeldingPower.Current")]
        public async Task ACalibrationSpinQueuesOneCorrectionOnItsPart(string family, DeviceAction increase, DeviceAction decrease, string part)
        {
            var device = NewDevice(family);
            var announced = new List<string>();
            device.PropertyChanged += (s, e) => announced.Add(e.PropertyName);

            await device.ExecuteAsync(increase);
            Assert.Equal(1, Queue(device, part));
            await device.ExecuteAsync(decrease);
            Assert.Equal(2, Queue(device, part));
            Assert.Contains(part.Split('.')[0], announced);
        }

        /// <summary>
        /// A requested-voltage change (WeldingPowerCalibration) is queued only while calibration mode
        /// is on.
        /// </summary>
        [Fact]
        public async Task ARequestedVoltageChangeIsQueuedOnlyInCalibrationMode()
        {
            var device = NewDevice("ZEXN800");

            await device.ExecuteAsync(DeviceAction.SetRequestedWeldingVoltage);
            Assert.Equal(0, device.WeldingPowerSettings.RequestedVoltageCorrectionQueue);

            device.CalibrationMode.Activated = true;
            await device.ExecuteAsync(DeviceAction.SetRequestedWeldingVoltage);
            Assert.Equal(1, device.WeldingPowerSettings.RequestedVoltageCorrectionQueue);
        }

        /// <summary>
        /// DeviceFamilyBrandSelector (a .bin file names no brand): its only brand is chosen at once,
        /// the models listed by name, and Open is offered only once a model is chosen.
        /// </summary>
        [Fact]
        public void TheFileBrandSelectorOffersOpenOnlyOnceAModelIsChosen()
        {
            var vm = new DeviceFamilyBrandSelector_ViewModel();
            var changed = new List<string>();
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.True(vm.IsBrandSelected);
            Assert.Equal(DeviceBrand.ZEXN4000, vm.SelectedBrand.Key);
            Assert.Equal(new[] { "ZEEN-1500", "ZEEN-4000" }, vm.ModelsFromSelectedBrand.Take(2).Select(m => m.Name));
            Assert.False(vm.OpenButtonIsEnabled);

            vm.SelectedModel = vm.ModelsFromSelectedBrand[1];
            Assert.True(vm.OpenButtonIsEnabled);
            Assert.Equal(DeviceModel.ZEEN_4000, vm.SelectedModel.Key);
            Assert.Equal(new[] { nameof(vm.OpenButtonIsEnabled), nameof(vm.SelectedModel) }, changed);
        }

        enum Coupler { Reducer, NoReducer }

        /// <summary>
        /// The enum converter's entries are whole member names: one that only ends the value's name
        /// does not match it, while a name among the value's flags still does.
        /// </summary>
        [Fact]
        public void TheEnumConverterMatchesWholeMemberNamesOnly()
        {
            var converter = new EnumToBooleanConverter();
            Assert.False((bool)converter.Convert(Coupler.NoReducer, typeof(bool), "Reducer", null));
            Assert.True((bool)converter.Convert(Coupler.NoReducer, typeof(bool), "!Reducer", null));
            Assert.True((bool)converter.Convert(VisibleButtonsFlag.OkVisible | VisibleButtonsFlag.SendVisible, typeof(bool), "SendVisible", null));
        }
    }
}

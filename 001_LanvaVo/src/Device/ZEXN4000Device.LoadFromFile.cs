/*
 * Loads weld records from a file into the device. It first tries the serializable structure and
 * falls back to parsing a memory dump when that throws or leaves parse errors. It then sets the
 * record capacity figures and rebuilds the operator and construction-site lists from the loaded
 * welds before marking the device initialized.
 */
using LanvaVo.Common.Results;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;

using System.Linq;
using System.Threading;

namespace LanvaVo.Device {
    public partial class ZEXN4000Device : DeviceBase {
        private void LoadFromFileTool() {
            bool isLoaded = LoadFromSerializableFile(WeldsFile.FileData);
            // The fallback runs when the load throws or leaves _parseErrors above zero, and only
            // then is Status changed.
            if(!isLoaded || _parseErrors > 0) {
                IResult result = OpenFileStructFromMemoryDump(WeldsFile.FileData);
                this.Status = result.GetMessage().GetStringMessage();
            }
            this.RecordWelding.Enabled = true;
            this.RecordWelding.Capacity = 3000;
            this.RecordWelding.UsedSpace = this.WeldList.Count;
            this.RecordWelding.UsageText = null;
            // Auto-fill is off while the list is cleared and refilled, and it is turned back on
            // after the loop.
            _welderOperatorList.AutoFillEmptyList = false;
            _welderOperatorList.Clear();
            _constructionSiteList.AutoFillEmptyList = false;
            _constructionSiteList.Clear();
            // Each weld adds its operator and site only if no entry with the same Code exists yet,
            // so three welds by one operator code yield one operator entry.
            foreach(dynamic zgrzew in WeldList) {
                if (!_welderOperatorList.Any(oper => {
                    return oper.Code == zgrzew._Weld.Operator.Code;
                })) {
                    _welderOperatorList.Add(new WelderOperator {
                        Code = zgrzew._Weld.Operator.Code,
                        Name = zgrzew._Weld.Operator.Name
                    });
                }
                if(!_constructionSiteList.Any(bud => {
                    return bud.Code == zgrzew._Weld.Budowa.Code;
                })) {
                    _constructionSiteList.Add(new ConstructionSite {
                        Code = zgrzew._Weld.Budowa.Code,
                        Name = zgrzew._Weld.Budowa.Name,
                    });
                }
            }
            _welderOperatorList.AutoFillEmptyList = true;
            _constructionSiteList.AutoFillEmptyList = true;
            Thread.Sleep(500);
            this.Initialized = true;
        }

        private bool LoadFromSerializableFile(object fileData) {
            try {
                // Any exception, including a failed cast when fileData is not a
                // SerializableStruct, is caught and turned into false.
                this.LoadFromSerializableStruct((SerializableStruct)fileData);
                return true;
            }catch {
                return false;
            }
        }
    }
}

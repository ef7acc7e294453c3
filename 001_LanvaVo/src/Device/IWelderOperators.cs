/*
 * List of welder operators that also carries nullable selection and badge options.
 */
using LanvaVo.Device.Parameters;
using System.Collections.Generic;

namespace LanvaVo.Device
{
    public interface IWelderOperators : IList<IWelderOperator>
    {
        bool? OperatorSelection { get; set; }
        bool? OperatorBadge { get; set; }
    }
}

/*
 * Reference lists for decoding traceability codes: compounds, components, manufacturers and custom
 * manufacturers, each item a settable code and name pair. Every collection has a setter, so a
 * whole list can be replaced rather than only edited.
 */
using System.Collections.Generic;

namespace LanvaVo.Services
{
    /// <summary>
    /// Reference lists used to decode traceability codes.
    /// </summary>
    public interface ITraceabilityDataBase
    {
        ICollection<ITraceabilityCompound> Compounds { get; set; }

        ICollection<ITraceabilityComponent> Components { get; set; }

        ICollection<ITraceabilityManufacturer> Manufacturers { get; set; }

        /// <summary>
        /// Uses the same item type as Manufacturers but is kept as its own collection.
        /// </summary>
        ICollection<ITraceabilityManufacturer> CustomManufacturers { get; set; }
    }

    public interface ITraceabilityCompound
    {
        string Code { get; set; }

        string Name { get; set; }
    }

    public interface ITraceabilityComponent
    {
        string Code { get; set; }

        string Name { get; set; }
    }

    public interface ITraceabilityManufacturer
    {
        string Code { get; set; }

        string Name { get; set; }
    }
}

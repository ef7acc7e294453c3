/*
 * Code-and-name pair implementing ITraceabilityManufacturer, serialized as XML attributes.
 */
using System.Xml.Serialization;

namespace LanvaVo.Services
{
	public class Manufacturer : ITraceabilityManufacturer
	{
		[XmlAttribute]
		public string Code { get; set; }

		[XmlAttribute]
		public string Name { get; set; }
	}
}

/*
 * Writes the device's identity, calibration, owner and weld records to XML and keeps the operator
 * and construction-site lists in step with the welds it records. WriteXml writes the fixed device
 * elements first and then one Weld element per record, with attributes chosen by
 * WeldRecordPropertyNameList. The other members send a memory-format command over the connection,
 * run settings uploads on worker threads, and mark the device initialized once basic settings have
 * been read.
 */
using LanvaVo.Services;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LanvaVo.Device.Parameters;
using System.IO;
using System.Windows;
using System.Reflection.Emit;
using System.Linq;
using System.Linq.Expressions;
using LanvaVo.Tools;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace LanvaVo.Device
{
    public partial class BascomDevice : DeviceBase, IXmlSerializable
    {
        /// <summary>
        /// Adds the weld, then gives its operator and construction-site codes to the first list
        /// entry whose code is empty or already equal to them. For example, with operator codes
        /// ["A", ""], a weld by "B" fills the second entry, while a weld by "A" matches the first
        /// and leaves it as it was. If no entry is empty or matching, the list is left unchanged.
        /// </summary>
        private void WeldsListAdd(dynamic weld)
        {
            _weldList.Add(weld);

            IWelderOperator @operator = WelderOperatorList.FirstOrDefault(x => string.IsNullOrEmpty(x.Code) || x.Code.Equals(weld.Operator));
            if (@operator != null)
            {
                @operator.Code = (string)weld.Operator;
            }
            IConstructionSite constructionSiteEntry = ConstructionSiteList.FirstOrDefault(x => string.IsNullOrEmpty(x.Code) || x.Code.Equals(weld.ConstructionSite));
            if (constructionSiteEntry != null)
            {
                constructionSiteEntry.Code = (string)weld.ConstructionSite;
            }
        }

        /// <summary>
        /// These wrapper types are built as copies of an existing document or element through the
        /// base copy constructors.
        /// </summary>
        public class UhxDocument : XDocument
        {
            public UhxDocument(XDocument t) : base(t)
            {

            }
        }
        public class UhnxDocument : XDocument
        {
            public UhnxDocument(XDocument t) : base(t)
            {
            }
        }
        public class UhxWeld : XElement
        {
            public UhxWeld(XElement t) : base(t)
            {
            }
        }
        public class UhnxWeld : XElement
        {
            public UhnxWeld(XElement t) : base(t)
            {

            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("DeviceBrand", DeviceType.DeviceBrand.ToString());
            writer.WriteElementString("DeviceModel", DeviceType.DeviceModel.GetDescription());
            writer.WriteStartElement("SerialNumber");
            writer.WriteAttributeString("Number", SerialNumber.Number.ToString());
            writer.WriteAttributeString("ManufactureYear", SerialNumber.ManufactureYear.ToString());
            writer.WriteEndElement();
            writer.WriteElementString("SoftwareVersion", SoftwareVersion.ToString());
            if (CalibrationDateIncluded)
            {
                writer.WriteStartElement("CalibrationDates");
                // The flag acts as a precondition, because Value throws when no validity date is
                // set. The date text follows the current culture's short date format.
                writer.WriteAttributeString("ValidityDate", CalibrationDates.ValidityDate.Value.ToShortDateString());
                writer.WriteEndElement();
            }

            writer.WriteStartElement("WelderOwner");
            writer.WriteElementString("Name1", WelderOwner.Name1);
            writer.WriteElementString("Name2", WelderOwner.Name2);
            writer.WriteEndElement();

            writer.WriteStartElement("Welds");
            foreach (dynamic weld in WeldList)
            {
                writer.WriteStartElement("Weld");
                foreach (string item in WeldRecordPropertyNameList)
                {
                    // An attribute is written only when the value is not a delegate, the name does
                    // not start with an underscore, and the value is not null. So a name like
                    // "_id" is never written.
                    if (!(weld[item] is Delegate) && !item.StartsWith("_") && (weld[item] != null))
                    {
                        writer.WriteAttributeString(item, weld[item].ToString());
                    }
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Wyślij żądanie skasowania pamięci zgrzewów
        /// </summary>
        public virtual void FormatPamieciZgrzewow()
        {
            // The command writes a single byte and then reads one byte back, which is thrown away.
            Connection.SendData(delegate
            {
                Connection.Stream.WriteByte(0x01);
                Connection.Stream.ReadByte();
            }, 206);
        }

        public void WyslijUstZaawansowane()
        {
        }

        /// <summary>
        /// Wysyłanie wszystkich ustawień zaawansowanych do terminala w wątku roboczym
        /// </summary>
        public Task WyslijUstZaawansowaneAsync() => Task.Run(() => { WyslijUstZaawansowane(); });

        /// <summary>
        /// Wysyłanie wszystkich ustawień podstawowych w wątku roboczym
        /// </summary>
        public Task WyslijUstawieniaPodstawoweAsync() => Task.Run(() => { WyslijUstawieniaPodstawowe(); });


        public XmlSchema GetSchema()
        {
            // Returns no schema, which is the usual answer from IXmlSerializable.GetSchema.
            return null;
        }


        public override void Initialize()
        {
            // When there is no connection, the device stays uninitialized. Initialized is set only
            // after the settings read returns, so an exception during the read leaves it false.
            if (Connection.Connected)
            {
                PobierzUstawieniaPodstawowe();
                Initialized = true;
            }
        }
    }
}

/*
 * Loads a welder device's identity, owner names, calibration date and weld records from three
 * sources: a semicolon-separated text file, an XML document with English element names and one
 * with Polish element names. It also supplies the XmlSerializer read side for the class's own
 * saved format. Each file loader reads the header fields first and the welds last. Every weld is
 * created with New.Weld and filled by WeldsParser for the matching source type, using the device
 * brand, model, software version and dateTimeParser. A weld is passed to WeldsListAdd only when
 * that parse succeeds.
 */
#pragma warning disable CS8612

using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace LanvaVo.Device
{
    public partial class BascomDevice : DeviceBase, IXmlSerializable
    {
        #region Podział zadań promu
        /// <summary>
        /// The file's first two lines are owner names and the third is "model;number;year". The
        /// fourth starts with the version, then comes an optional calibration line. After that come
        /// weld records that begin with '&gt;' and end with '&lt;', possibly spread over several
        /// lines. Address1 is cleared because this format carries no address.
        /// </summary>
        private void LoadFromTextFile(string filename)
        {            
            StreamReader streamReader = new StreamReader(File.Open(filename, FileMode.Open));

            WelderOwner.Name1 = streamReader.ReadLine();
            WelderOwner.Name2 = streamReader.ReadLine();
            WelderOwner.Address1 = null;

            string[] header = streamReader.ReadLine().Split(';');

            string modelName = header[0];
            // The file's "UHEN PLUS" is mapped to the description of DeviceModel.UHEN25_PLUS
            // before SetWelderModel sees it.
            if (modelName.Equals("UHEN PLUS"))
            {
                modelName = DeviceModel.UHEN25_PLUS.GetDescription();
            }
            SetWelderModel(modelName);

            // A non-numeric serial number becomes 0, and on the next statement a non-numeric year
            // becomes the current year.
            SerialNumber.Number = int.TryParse(header[1], out int number) ? number : 0;

            int manufacturingYear;
            SerialNumber.ManufactureYear = int.TryParse(header[2], out manufacturingYear) ? manufacturingYear : DateTime.Now.Year;

            string[] headerVersion = streamReader.ReadLine().Split(';');
            SetVersion(Version.Parse(headerVersion[0]));

            if (CalibrationDateIncluded)
            {
                // Peek returns the next character code without consuming it. 62 is '>', so a weld
                // record directly after the version line means there is no calibration line, and
                // the flag is switched off with a null date.
                if (streamReader.Peek() == 62)
                {
                    CalibrationDateIncluded = false;
                    CalibrationDates.ValidityDate = null;
                }
                else
                {
                    string[] headerDateOfCalibration = streamReader.ReadLine()?.Split(';');
                    // The first three fields are joined with '-', so "Y;M;D" becomes "Y-M-D"
                    // before DateTime.Parse reads it under the current culture.
                    CalibrationDates.ValidityDate = DateTime.Parse(headerDateOfCalibration?[0] + "-" + headerDateOfCalibration?[1] + "-" + headerDateOfCalibration?[2]);
                }
            }

            while (!streamReader.EndOfStream)
            {
                string currentLine = streamReader.ReadLine();

                // Lines outside a record that do not start with '>' are skipped.
                if (currentLine != null && (currentLine.Length > 0 && currentLine[0] == '>'))
                {
                    currentLine = currentLine.Remove(0, 1);
                    // A ';' is appended only when the record continues, so the last field of one
                    // line and the first field of the next stay separated after joining.
                    if (!currentLine.EndsWith("<", StringComparison.Ordinal))
                    {
                        currentLine += ";";
                    }

                    // Trace: ">a;b" followed by "c<" gives "a;b;", then "a;b;c<", which is
                    // stripped to "a;b;c" and parsed. A one-line ">a<" enters the loop only
                    // because it ends with '<', and is parsed as "a" without reading more.
                    while (currentLine.EndsWith("<", StringComparison.Ordinal) || !streamReader.EndOfStream)
                    {
                        if (!currentLine.EndsWith("<", StringComparison.Ordinal))
                        {
                            currentLine += streamReader.ReadLine();
                        }
                        if (currentLine[currentLine.Length - 1] == '<')
                        {
                            currentLine = currentLine.Remove(currentLine.Length - 1);

                            dynamic newWeld = New.Weld();
                            if (WeldsParser<string>.TryParse(currentLine, DeviceType.DeviceBrand, DeviceType.DeviceModel, SoftwareVersion, dateTimeParser, ref newWeld))
                            {
                                WeldsListAdd(newWeld);
                            }
                            // Whether the record parsed or not, break returns to the outer loop to
                            // look for the next '>' line.
                            break;
                        }
                        else
                        {
                            // The appended line did not close the record, so a separator is added
                            // before the next line is joined.
                            currentLine += ";";
                        }
                    }
                }
            }
            streamReader.Close();
        }
        #endregion

        #region Podział zadań uhx
        /// <summary>
        /// XmlSerializer hands a type that implements IXmlSerializable to that type's own members,
        /// and ReadXml below is the matching read side. FileMode.Create overwrites an existing
        /// file.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(BascomDevice));

            FileStream writer = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            serializer.Serialize(writer, this);
            writer.Close();
        }


        /// <summary>
        /// Reads the layout rooted at Device. The calibration date is read only when
        /// CalibrationDateIncluded is already set. A missing Name1 or Name2 gives null through
        /// ?.Value, and no Weld elements means no welds are added.
        /// </summary>
        public void LoadFromXmlFile(UhxDocument xDocument)
        {
            SetWelderModel(xDocument.Elements("Device").Elements("DeviceModel").FirstOrDefault().Value);

            SetVersion(Version.Parse(xDocument.Elements("Device").Elements("SoftwareVersion").FirstOrDefault()?.Value));

            SerialNumber.Number = StringTools.ToInt(xDocument.Elements("Device").Elements("SerialNumber").FirstOrDefault().Attribute("Number").Value);
            SerialNumber.ManufactureYear = StringTools.ToInt(xDocument.Elements("Device").Elements("SerialNumber").FirstOrDefault().Attribute("ManufactureYear").Value);
            if (CalibrationDateIncluded)
            {
                string dateOfCalibration = xDocument.Elements("Device").Elements("CalibrationDates").FirstOrDefault().Attribute("ValidityDate").Value;
                CalibrationDates.ValidityDate = dateTimeParser.ParseDate(dateOfCalibration);
            }

            WelderOwner.Name1 = xDocument.Elements("Device").Elements("WelderOwner").Elements("Name1").FirstOrDefault()?.Value;
            WelderOwner.Name2 = xDocument.Elements("Device").Elements("WelderOwner").Elements("Name2").FirstOrDefault()?.Value;


            foreach (XElement item in xDocument.Elements("Device").Elements("Welds").Elements("Weld"))
            {
                dynamic newWeld = New.Weld();
                // Each Weld element is wrapped in UhxWeld so the generic parser can read it.
                if (WeldsParser<BascomDevice.UhxWeld>.TryParse(new UhxWeld(item), DeviceType.DeviceBrand, DeviceType.DeviceModel, SoftwareVersion, dateTimeParser, ref newWeld))
                {
                    WeldsListAdd(newWeld);
                }
            }
        }
        #endregion      

        #region Podział zadań uhnx
        /// <summary>
        /// Follows the same sequence as the Uhx loader, for the Polish-named layout rooted at
        /// Zgrzewarka. Welds are found under Zgrzewy, Dane and Zgrzew, and each is wrapped in
        /// UhnxWeld.
        /// </summary>
        public void  LoadFromXmlFile(UhnxDocument xDocument)
        {
            SetWelderModel(xDocument.Elements("Zgrzewarka").Elements("NazwaUrzadzenia").FirstOrDefault()?.Value);
            SetVersion(Version.Parse(xDocument.Elements("Zgrzewarka").Elements("Wersja").FirstOrDefault()?.Value));

            SerialNumber.Number = StringTools.ToInt(xDocument.Elements("Zgrzewarka").Elements("NumerFabryczny").FirstOrDefault().Value);
            SerialNumber.ManufactureYear = StringTools.ToInt(xDocument.Elements("Zgrzewarka").Elements("RokProdukcji").FirstOrDefault().Value);
            if (CalibrationDateIncluded)
            {
                string dateOfCalibration = xDocument.Elements("Zgrzewarka").Elements("DataKalibracji").FirstOrDefault()?.Value;
                CalibrationDates.ValidityDate = dateTimeParser.ParseDate(dateOfCalibration);
            }

            WelderOwner.Name1 = xDocument.Elements("Zgrzewarka").Elements("Wlasciciel1").FirstOrDefault()?.Value;
            WelderOwner.Name2 = xDocument.Elements("Zgrzewarka").Elements("Wlasciciel2").FirstOrDefault()?.Value;

            foreach (XElement item in xDocument.Elements("Zgrzewarka").Elements("Zgrzewy").Elements("Dane").Elements("Zgrzew"))
            {
                dynamic newWeld = New.Weld();
                if (WeldsParser<UhnxWeld>.TryParse(new UhnxWeld(item), DeviceType.DeviceBrand, DeviceType.DeviceModel, SoftwareVersion, dateTimeParser, ref newWeld))
                {
                    WeldsListAdd(newWeld);
                }
            }
        }
        #endregion

        /// <summary>
        /// Walks every node in document order and acts only on start elements whose names match a
        /// case. ReadString consumes the element's text content.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {

            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "DeviceBrand":
                            // The brand text is read and compared with DeviceType.DeviceBrand.
                            // Either way the loop moves to the next node, since nothing follows
                            // the switch.
                            if (DeviceType.DeviceBrand.ToString() != reader.ReadString())
                            {
                                continue;
                            }
                            break;
                        case "DeviceModel":
                            SetWelderModel(reader.ReadString());
                            break;
                        case "SerialNumber":
                            // Serial number and year come from attributes, not element text.
                            SerialNumber.Number = StringTools.ToInt(reader.GetAttribute("Number"));
                            SerialNumber.ManufactureYear = StringTools.ToInt(reader.GetAttribute("ManufactureYear"));
                            break;
                        case "SoftwareVersion":
                            SetVersion(Version.Parse(reader.ReadString()));
                            break;
                        case "CalibrationDates":   
                            // Unlike the file loaders, this branch runs whether or not
                            // CalibrationDateIncluded is set. WriteXml writes a short date.
                            CalibrationDates.ValidityDate = dateTimeParser.ParseDate(reader.GetAttribute("ValidityDate"));
                            break;
                        case "Name1":
                            WelderOwner.Name1 = reader.ReadString();
                            break;
                        case "Name2":
                            WelderOwner.Name2 = reader.ReadString();
                            break;
                        case "Weld":   
                            {
                                dynamic newWeld = New.Weld();
                                // The parser receives the reader itself, so the outer loop resumes
                                // from wherever the parser leaves it.
                                if (WeldsParser<XmlReader>.TryParse(reader, DeviceType.DeviceBrand, DeviceType.DeviceModel, SoftwareVersion, dateTimeParser, ref newWeld))
                                {
                                    WeldsListAdd(newWeld);
                                }
                                break;
                            }
                    }
                }
            }
        }
    }
}

/*
 * Downloads an XML catalogue of the latest firmware per device model, maps it onto
 * FirmwareCollection and Firmware, and tells whether a device's version is current. The
 * constructor fetches the catalogue at once, so building an instance does network I/O. A failed
 * fetch leaves LastFirmwares null, and IsFirmwareUpdated then reports every device as up to date.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
namespace ZALREBEX.Codigo_fuente.Actualizador
{
    public class ActualizadorFirmware
    {
        public FirmwareCollection LastFirmwares { get; set; }

        public ActualizadorFirmware()
        {
            LastFirmwares = GetLastFirmwareInfo();
        }

        public FirmwareCollection GetLastFirmwareInfo()
        {
            // Cleared first so that any failure below leaves null rather than an older catalogue.
            LastFirmwares = null;
            try
            {
                string uri = "https://www.firmware-vendor.example/wp-content/uploads/appinfo/firmwares.xml";
                XmlSerializer serializer = new XmlSerializer(typeof(FirmwareCollection));

                // DTD processing is prohibited, so a document that carries a DTD makes the read
                // throw and ends in the catch.
                XmlReader reader = XmlReader.Create(uri, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
                LastFirmwares = (FirmwareCollection)serializer.Deserialize(reader);
                reader.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            return LastFirmwares;
        } 

        public bool IsFirmwareUpdated(string model, string version)
        {
            // Removes every occurrence of Mod_, so Mod_X1 matches a catalogue device X1. The first
            // entry that lists the model decides the result, and a model that no entry lists
            // counts as up to date.
            model = model.Replace("Mod_","");
            if (LastFirmwares == null || LastFirmwares.Firmwares == null) return true;
            foreach (var firmware in LastFirmwares.Firmwares)            
            { 
                foreach(var device in firmware.Devices) 
                {
                    if(model == device)
                    {
                        if (IsLessThanLastVersion(version, firmware.Version)) return false; else return true;
                    }
                }
            }
            return true;
        }

        public bool IsLessThanLastVersion(string myVersion, string lastVersion)
        {
            // Only the first two numeric parts are compared: 1.4.9 against 1.5.0 is older, but
            // 1.5.9 against 1.5.0 is not. Each version needs at least two dot-separated integers,
            // or the parsing or indexing throws.
            int[] my = Array.ConvertAll(myVersion.Split('.'), s => int.Parse(s));
            int[] last = Array.ConvertAll(lastVersion.Split('.'), s => int.Parse(s));

            if (last[0] > my[0]) return true;
            else if(last[0] == my[0]) 
            {
                if (last[1] > my[1]) return true; else return false; 
            }
            else return false;
        }
    }

    [Serializable]
    public class Firmware
    {
        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("Version")]
        public string Version{ get; set; }

        [XmlArray("Devices")]
        [XmlArrayItem("Device", typeof(string))]
        public List<string> Devices { get; set; }

        [XmlElement("Url")]
        public string Url { get; set; }
    }

    [Serializable]
    [XmlRoot("FirmwareCollection")]
    public class FirmwareCollection
    {
        [XmlArray("Firmwares")]
        [XmlArrayItem("Firmware", typeof(Firmware))]
        public List<Firmware> Firmwares { get; set; }
    }
}

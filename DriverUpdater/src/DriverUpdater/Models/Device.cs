using System.Xml.Serialization;

namespace DriverUpdater.Models
{
    /// <summary>A scanned device; read from the same device XML as its Driver (root "Driver").</summary>
    [XmlRoot("Driver")]
    public class Device
    {
        [XmlElement("DriverInfFilename")]
        public string DriverInfFileName { get; set; }

        [XmlIgnore]
        public Driver ActiveDriver { get; set; }
    }
}

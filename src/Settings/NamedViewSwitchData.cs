/*
 * Holds the single persisted flag of the named view switch as an XML-serialisable object, written
 * and read by NamedViewSwitch.
 */
using Grasshopper.Kernel;
using System.Xml.Serialization;
using Grasshopper.GUI.Canvas;
using System.Windows.Forms;
using System.Xml;
using Grasshopper.GUI;
using Rhino.DocObjects;

namespace Motion.Settings
{
    [XmlRoot()]
    public class NamedViewSwitchData
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances while
        /// deserialising.
        /// </summary>
        public NamedViewSwitchData()
        {

        }

        public NamedViewSwitchData(bool isActive)
        {
            this.IsActive = isActive;
        }

        [XmlElement(ElementName = "IsActive")]
        public bool IsActive { get; set; }
    }
}

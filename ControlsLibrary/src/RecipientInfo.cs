/*
 * Recipient record whose three fields are serialized as XML attributes rather than elements.
 */
using System.Xml.Serialization;
using ClientTypes;

namespace ControlsLibrary
{
    public struct RecipientInfo
    {
        [XmlAttribute]
        public int Type;

        [XmlAttribute]
        public string Name;

        [XmlAttribute]
        public EmailAddress Address;
    }
}

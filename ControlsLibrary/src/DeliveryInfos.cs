/*
 * Holds delivery records for one shared resource in a shape that XmlSerializer can write as
 * attributes. Typed values such as the account and the link are stored in ignored fields and
 * exposed as strings through explicit conversions. Both types use value equality. A default Info
 * and an unlinked, empty DeliveryInfos serve as the empty markers, and AddInfos depends on the
 * first of these to detect a missing match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ClientTypes;
using Microsoft.Win32;

namespace ControlsLibrary
{
    /// <summary>
    /// One delivery event: who received it, when, with what status, and from which location, device
    /// and app type.
    /// </summary>
    public struct Info
    {
        public static readonly Info Empty = new Info();

        /// <summary>
        /// The string form of Account for serialization, converted both ways by EmailAddress's
        /// explicit operators.
        /// </summary>
        [XmlAttribute("Account")]
        public string RecipientAddress { get { return (string)Account; } set { Account = (EmailAddress)value; } }
        [XmlIgnore]
        public EmailAddress Account;
        [XmlAttribute]
        public DateTime Date;
        [XmlAttribute]
        public DeliveryStatusEnum Status;
        [XmlAttribute]
        public string Location;
        [XmlAttribute]
        public string Device;
        [XmlAttribute]
        public AppTypeEnum AppType;

        /// <summary>
        /// True only when every field holds its default value, the same as Info.Empty.
        /// </summary>
        [XmlIgnore]
        public bool IsEmpty { get { return this.Equals(Empty); } }

        /// <summary>
        /// Compares all six fields, so two records match only when they agree on every value.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (typeof (Info) != obj.GetType())
                return false;
            var o = (Info) obj;
            return 
                Account == o.Account &&
                AppType == o.AppType &&
                Date == o.Date &&
                Device == o.Device &&
                Location == o.Location &&
                Status == o.Status;
        }

        /// <summary>
        /// Combines the same six fields that Equals compares, so equal records give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 690121069;
            hashCode = hashCode*-1521134295 + Date.GetHashCode();
            hashCode = hashCode*-1521134295 + Status.GetHashCode();
            hashCode = hashCode*-1521134295 + Account.GetHashCode();
            hashCode = hashCode*-1521134295 + EqualityComparer<string>.Default.GetHashCode(Location);
            hashCode = hashCode*-1521134295 + EqualityComparer<string>.Default.GetHashCode(Device);
            hashCode = hashCode*-1521134295 + AppType.GetHashCode();
            return hashCode;
        }

        public override string ToString()
        {
            return Equals(Empty)
                ? "{EMPTY}"
                : string.Format("{{account:'{0}',  status:{1},  date:#{2}#,  location:'{3}',  device:'{4}'}}", Account, Status, Date, Location, Device);
        }

        public static bool operator ==(Info i1, Info i2)
        {
            return i1.Equals(i2);
        }

        public static bool operator !=(Info i1, Info i2)
        {
            return !i1.Equals(i2);
        }
    }

    /// <summary>
    /// The delivery history of one linked resource, with its type and name.
    /// </summary>
    public class DeliveryInfos : IEquatable<DeliveryInfos>
    {
        public static readonly DeliveryInfos Empty = new DeliveryInfos();

        [XmlIgnore]
        public StealthLink Link { get; set; }
        [XmlAttribute]
        public ResourceTypeEnum Type { get; set; }
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute("Link")]
        public string LinkString { get { return (string)Link; } set { Link = (StealthLink)value; } }

        private List<Info> infos;
        /// <summary>
        /// Created on first read, so the getter never returns null, even after deserialization
        /// leaves the field unset.
        /// </summary>
        public List<Info> Infos
        {
            get { return infos ?? (infos = new List<Info>()); }
            set { infos = value; }
        }

        /// <summary>
        /// True for an instance with no link, default type, null name and an empty Infos list.
        /// </summary>
        public bool IsEmpty { get { return Equals(Empty); } }

        /// <summary>
        /// Records are keyed by account, date and status. FirstOrDefault yields the empty Info when
        /// nothing matches, and the new record is then added, unless it is itself empty, which
        /// throws. A match is skipped, so duplicates are not stored. It throws if the match
        /// disagrees on app type, device or location. Records added before a throw stay in the
        /// list.
        /// </summary>
        public void AddInfos(IEnumerable<Info> newInfos)
        {
            foreach (var newinfo in newInfos)
            {
                var info = Infos.FirstOrDefault(i => i.Account == newinfo.Account && i.Date == newinfo.Date && i.Status == newinfo.Status);
                if (info.IsEmpty)
                {
                    if (newinfo.IsEmpty)
                        throw new ArgumentException();
                    Infos.Add(newinfo);
                }
                else
                {
                    if (info.Account != newinfo.Account)
                        throw new ArgumentException();
                    if (info.AppType != newinfo.AppType)
                        throw new ArgumentException();
                    if (info.Device != newinfo.Device)
                        throw new ArgumentException();
                    if (info.Location != newinfo.Location)
                        throw new ArgumentException();
                }
            }
        }

        #region IEquatable

        /// <summary>
        /// Infos are compared in order, so the same records in a different order are not equal.
        /// </summary>
        public bool Equals(DeliveryInfos other)
        {
            return
                Link.Equals(other.Link) &&              //Link equality
                Type == other.Type &&                   //Type equality
                Name == other.Name &&                   //Name equality
                Infos.SequenceEqual(other.Infos);       //Infos equality
        }

        /// <summary>
        /// Works only for an exact DeliveryInfos type; subclasses compare as unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (typeof (DeliveryInfos) != obj.GetType())
                return false;

            var o = (DeliveryInfos) obj;
            return Equals(o);
        }

        #endregion

        public override int GetHashCode()
        {
            var hashCode = 1943652502;
            hashCode = hashCode*-1521134295 + EqualityComparer<StealthLink>.Default.GetHashCode(Link);
            hashCode = hashCode*-1521134295 + Type.GetHashCode();
            hashCode = hashCode*-1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode*-1521134295 + EqualityComparer<List<Info>>.Default.GetHashCode(Infos);
            return hashCode;
        }
    }
}

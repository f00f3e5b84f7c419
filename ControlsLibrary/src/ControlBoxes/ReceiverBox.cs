/*
 * Keeps the state of one recipient box: address, title, tracked resources, timeline entries,
 * display flags, and pixel position and size. Status and StatusDate come from the Email-type
 * resource. AddTimelineInfo keeps TimelineInfos sorted, so entries can be added in any order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ClientTypes;

namespace ControlsLibrary.ControlBoxes
{
    internal class ReceiverBox
    {
        internal EmailAddress Address { get; }
        internal string Title { get; set; }
        internal List<Resource> Resources { get; }
        internal List<TimelineInfo> TimelineInfos { get; }
        /// <summary>
        /// Resource is a value type, so with no Email resource FirstOrDefault yields a default
        /// Resource and this returns the enum's default value rather than throwing; StatusDate
        /// behaves the same way.
        /// </summary>
        internal ResourceStatusEnum Status
        {
            get
            {
                if (this.Resources == null) return ResourceStatusEnum.Invalid;
                return this.Resources.FirstOrDefault(r => r.Type == ResourceTypeEnum.Email).Status;
            }
        }
        internal DateTime StatusDate
        {
            get
            {
                if (this.Resources == null) return DateTime.MinValue;
                return this.Resources.FirstOrDefault(r => r.Type == ResourceTypeEnum.Email).Date;
            }
        }
        internal bool? Screenshot { get; set; }
        internal bool SeenByPhone { get; set; }
        internal bool SeenByPC { get; set; }
        internal bool IsExpanded { get; set; }
        internal bool IsTimelineExpanded { get; set; }
        /// <summary>
        /// Only ShowFullTimeline sets this, and only to true.
        /// </summary>
        internal bool IsShowFullTimeline { get; private set; }
        internal int TimelineTop { get; set; }

        internal int Width { get; set; }
        internal int Height { get; set; }
        /// <summary>
        /// Size, Location, Right, Bottom and Bounds are all derived from the four int properties.
        /// </summary>
        internal Size Size
        {
            get { return new Size(this.Width, this.Height); }
            set
            {
                this.Width = value.Width;
                this.Height = value.Height;
            }
        }
        internal int Left { get; set; }
        internal int Top { get; set; }
        internal Point Location
        {
            get { return new Point(this.Left, this.Top); }
            set
            {
                this.Left = value.X;
                this.Top = value.Y;
            }
        }
        internal int Right => this.Left + this.Width;
        internal int Bottom => this.Top + this.Height;
        internal Rectangle Bounds => new Rectangle(Left, Top, Width, Height);

        private ReceiverBox()
        {
            this.Resources = new List<Resource>();
            this.TimelineInfos = new List<TimelineInfo>();
        }
        internal ReceiverBox(EmailAddress address) : this()
        {
            this.Address = address;
        }

        internal void ShowFullTimeline()
        {
            this.IsShowFullTimeline = true;
        }

        internal void AddTimelineInfo(TimelineInfo timeline)
        {
            if (timeline.Status == DeliveryStatusEnum.None) throw new ArgumentException("timeline info can not be empty");

            // Finds the first entry the new one must precede, ordering by newest date first, then
            // higher Type, then ResourceName ascending. Example: existing dates 10:05 and 10:00
            // with a new 10:02 entry match index 1, so the new entry lands between them. Entries
            // equal on all three keys go after the existing ones, and if nothing matches the entry
            // is appended.
            var index = this.TimelineInfos.FindIndex(i => i.Date <= timeline.Date &&
                                                            (i.Date < timeline.Date || i.Type <= timeline.Type &&
                                                                (i.Type < timeline.Type || string.Compare(i.ResourceName, timeline.ResourceName) > 0)));
            if (index < 0)
            {
                this.TimelineInfos.Add(timeline);
            }
            else
            {
                this.TimelineInfos.Insert(index, timeline);
            }
        }

        public override string ToString()
        {
            return $"{this.Title}<{this.Address}>({this.Bounds}, {this.Status})";
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace xEngine.Framework
{
    /// <summary>
    /// A message of delimited records (HL7 v2, ASTM) under construction: its delimiters and the
    /// format of its time stamps. Serialize writes the message text, one record per line ending
    /// in a carriage return.
    /// </summary>
    public abstract class xDelimitedMessage
    {
        public char FieldDelimiter { get; set; } = '|';
        public char ComponentDelimiter { get; set; } = '^';
        public char RepeatDelimiter { get; set; } = '~';
        public char EscapeDelimiter { get; set; } = '\\';
        public char SubComponentDelimiter { get; set; } = '&';
        public string DateTimeFormat { get; set; } = "yyyyMMddHHmmss";

        /// <summary>
        /// Writes the text of the message to the buffer and returns the buffer.
        /// </summary>
        public PacketBuffer Serialize(PacketBuffer pb_)
        {
            byte[] text = Encoding.UTF8.GetBytes(ToString());
            pb_.Write(text, 0, text.Length);
            return pb_;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (xHL7Segment record in Records())
            {
                if (record != null)
                    record.Render(sb);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The top records of the message, in order.
        /// </summary>
        protected abstract IEnumerable<xHL7Segment> Records();

        /// <summary>
        /// A text value made safe for a field: the field delimiter and line breaks are replaced
        /// by HL7 escape sequences. Component and repeat delimiters stay, since callers compose
        /// values with them (e.g. "ORU^R01").
        /// </summary>
        internal string Escape(string value_)
        {
            if (string.IsNullOrEmpty(value_))
                return string.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (char c in value_)
            {
                if (c == FieldDelimiter) sb.Append(EscapeDelimiter).Append('F').Append(EscapeDelimiter);
                else if (c == '\r') sb.Append(EscapeDelimiter).Append(".br").Append(EscapeDelimiter);
                else if (c != '\n') sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// One field or component value as text: time stamps in DateTimeFormat (empty for
        /// DateTime.MinValue), byte arrays in Base64, lists as repetitions, composite values by
        /// their components.
        /// </summary>
        internal string Format(object value_)
        {
            switch (value_)
            {
                case null:
                    return string.Empty;
                case string s:
                    return Escape(s);
                case DateTime dt:
                    return dt == DateTime.MinValue ? string.Empty : dt.ToString(DateTimeFormat);
                case DateTimeOffset dto:
                    return dto == DateTimeOffset.MinValue ? string.Empty : dto.ToString(DateTimeFormat);
                case byte[] bytes:
                    return Convert.ToBase64String(bytes);
                case xHL7Component comp:
                    return comp.Render();
                case IEnumerable list:
                    return string.Join(RepeatDelimiter.ToString(), list.Cast<object>().Select(Format));
                default:
                    return Escape(Convert.ToString(value_, System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>
    /// An HL7 v2 message: the MSH header with the patients below it.
    /// </summary>
    public class xHL7Storage : xDelimitedMessage
    {
        public xHL7Header Header { get; set; }

        protected override IEnumerable<xHL7Segment> Records()
        {
            return new xHL7Segment[] { Header };
        }
    }

    /// <summary>
    /// Base of the HL7 and ASTM model classes: each belongs to the storage it was made for.
    /// </summary>
    public abstract class xHL7Element
    {
        protected xHL7Element(xDelimitedMessage storage_)
        {
            Storage = storage_;
        }

        protected xDelimitedMessage Storage { get; }

        private static readonly Regex s_position = new Regex(@"^[fc](\d\d)x?_");

        /// <summary>
        /// The values of the properties and fields named fNN_ or cNN_, by their number NN
        /// (1-based), with empty places in between.
        /// </summary>
        protected string[] Positions()
        {
            var numbered = new SortedDictionary<int, string>();
            foreach (MemberInfo member in GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                Match m = s_position.Match(member.Name);
                if (!m.Success)
                    continue;
                if (member is PropertyInfo p)
                    numbered[int.Parse(m.Groups[1].Value)] = Storage.Format(p.GetValue(this));
                else if (member is FieldInfo f)
                    numbered[int.Parse(m.Groups[1].Value)] = Storage.Format(f.GetValue(this));
            }
            int count = numbered.Count == 0 ? 0 : numbered.Keys.Max();
            string[] values = new string[count];
            for (int i = 0; i < count; i++)
            {
                string v;
                values[i] = numbered.TryGetValue(i + 1, out v) ? v : string.Empty;
            }
            return values;
        }
    }

    /// <summary>
    /// A composite field value; its components are the cNN_ properties.
    /// </summary>
    public abstract class xHL7Component : xHL7Element
    {
        protected xHL7Component(xDelimitedMessage storage_) : base(storage_)
        {
        }

        public virtual string Render()
        {
            return string.Join(Storage.ComponentDelimiter.ToString(), Positions()).TrimEnd(Storage.ComponentDelimiter);
        }
    }

    /// <summary>
    /// A segment: its fields are the fNN_ properties; the segments below it follow it.
    /// </summary>
    public abstract class xHL7Segment : xHL7Element
    {
        protected xHL7Segment(xDelimitedMessage storage_) : base(storage_)
        {
        }

        protected abstract string SegmentId { get; }

        /// <summary>
        /// The segments that follow this one, in message order.
        /// </summary>
        protected virtual IEnumerable<xHL7Segment> Children()
        {
            return Enumerable.Empty<xHL7Segment>();
        }

        internal virtual void Render(StringBuilder sb_)
        {
            string fields = string.Join(Storage.FieldDelimiter.ToString(), Positions()).TrimEnd(Storage.FieldDelimiter);
            sb_.Append(SegmentId);
            if (fields.Length > 0)
                sb_.Append(Storage.FieldDelimiter).Append(fields);
            sb_.Append('\r');
            foreach (xHL7Segment child in Children())
            {
                if (child != null)
                    child.Render(sb_);
            }
        }

        /// <summary>
        /// A header record: its id, then the given delimiters as field 2 (field 1 is the field
        /// delimiter itself), then the fields from 3 on; the records below it follow it.
        /// </summary>
        internal void RenderHeader(StringBuilder sb_, params char[] delimiters_)
        {
            string fs = Storage.FieldDelimiter.ToString();
            sb_.Append(SegmentId).Append(fs).Append(delimiters_)
               .Append(fs).Append(string.Join(fs, Positions().Skip(2)).TrimEnd(Storage.FieldDelimiter)).Append('\r');
            foreach (xHL7Segment child in Children())
                child.Render(sb_);
        }
    }
}

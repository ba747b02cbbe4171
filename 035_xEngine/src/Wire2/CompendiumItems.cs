/*
 * Defines the compendium items that xwmWebPortalInit and xwmInfoResponse carry to a web portal
 * client, along with their wire layout. Each item with a Write and a Read puts its fields into a
 * PacketBuffer in a fixed order: strings go through WriteStringWithLen, and ints and bools go as
 * 32-bit values. The matching static Read rebuilds the item by reading in that same order.
 * WireList calls these per item after a count, so one mismatch between a Write and its Read shifts
 * every later field of the message body.
 */
using System;

namespace xEngine.Framework
{
    /// <summary>
    /// An orderable test of a portal compendium; orderOrder is its place in the list, as text.
    /// </summary>
    public class TestInfo
    {
        public string orderCode { get; set; }
        public string orderName { get; set; }
        public string orderContainer { get; set; }
        public string orderInstructions { get; set; }
        public string orderOrder { get; set; }

        /// <summary>
        /// The field order here is the wire format, and Read must consume the five strings in
        /// exactly this sequence.
        /// </summary>
        internal void Write(PacketBuffer pb_)
        {
            pb_.WriteStringWithLen(orderCode);
            pb_.WriteStringWithLen(orderName);
            pb_.WriteStringWithLen(orderContainer);
            pb_.WriteStringWithLen(orderInstructions);
            pb_.WriteStringWithLen(orderOrder);
        }

        /// <summary>
        /// Object initializer members run top to bottom, so the order of these lines is the read
        /// order and must match Write.
        /// </summary>
        internal static TestInfo Read(PacketBuffer pb_)
        {
            return new TestInfo
            {
                orderCode = pb_.ReadStringWithLen(),
                orderName = pb_.ReadStringWithLen(),
                orderContainer = pb_.ReadStringWithLen(),
                orderInstructions = pb_.ReadStringWithLen(),
                orderOrder = pb_.ReadStringWithLen()
            };
        }
    }

    /// <summary>
    /// BillingInfo and IcdInfo have the same layout, code then desc, so a reader given one type's
    /// Read on the other's data would not notice.
    /// </summary>
    public class BillingInfo
    {
        public string code { get; set; }
        public string desc { get; set; }

        internal void Write(PacketBuffer pb_)
        {
            pb_.WriteStringWithLen(code);
            pb_.WriteStringWithLen(desc);
        }

        internal static BillingInfo Read(PacketBuffer pb_)
        {
            return new BillingInfo { code = pb_.ReadStringWithLen(), desc = pb_.ReadStringWithLen() };
        }
    }

    public class IcdInfo
    {
        public string code { get; set; }
        public string desc { get; set; }

        internal void Write(PacketBuffer pb_)
        {
            pb_.WriteStringWithLen(code);
            pb_.WriteStringWithLen(desc);
        }

        internal static IcdInfo Read(PacketBuffer pb_)
        {
            return new IcdInfo { code = pb_.ReadStringWithLen(), desc = pb_.ReadStringWithLen() };
        }
    }

    /// <summary>
    /// A race or species; type is its racestatic sr_type.
    /// </summary>
    public class RaceInfo
    {
        public string code { get; set; }
        public string desc { get; set; }
        public int type { get; set; }

        internal void Write(PacketBuffer pb_)
        {
            pb_.WriteStringWithLen(code);
            pb_.WriteStringWithLen(desc);
            // The int follows the two strings, and Read takes it with ReadInt32 last.
            pb_.Write(type);
        }

        internal static RaceInfo Read(PacketBuffer pb_)
        {
            return new RaceInfo { code = pb_.ReadStringWithLen(), desc = pb_.ReadStringWithLen(), type = pb_.ReadInt32() };
        }
    }

    public class PhysicianInfo
    {
        public int physicianId { get; set; }
        public string physicianCode { get; set; }
        public string physicianNPI { get; set; }
        public string physicianLastName { get; set; }
        public string physicianFirstName { get; set; }
        public string physicianMiddle { get; set; }

        internal void Write(PacketBuffer pb_)
        {
            // The id comes first as an int32, unlike the other items, which start with strings.
            pb_.Write(physicianId);
            pb_.WriteStringWithLen(physicianCode);
            pb_.WriteStringWithLen(physicianNPI);
            pb_.WriteStringWithLen(physicianLastName);
            pb_.WriteStringWithLen(physicianFirstName);
            pb_.WriteStringWithLen(physicianMiddle);
        }

        internal static PhysicianInfo Read(PacketBuffer pb_)
        {
            return new PhysicianInfo
            {
                physicianId = pb_.ReadInt32(),
                physicianCode = pb_.ReadStringWithLen(),
                physicianNPI = pb_.ReadStringWithLen(),
                physicianLastName = pb_.ReadStringWithLen(),
                physicianFirstName = pb_.ReadStringWithLen(),
                physicianMiddle = pb_.ReadStringWithLen()
            };
        }
    }

    /// <summary>
    /// A field of the portal's entry screens: its tag, whether it must be filled, its default.
    /// </summary>
    public class RequiredFieldInfo
    {
        public string ftag { get; set; }
        public bool frequired { get; set; }
        public string fdefault { get; set; }

        internal void Write(PacketBuffer pb_)
        {
            pb_.WriteStringWithLen(ftag);
            // The bool goes as an int32, 1 or 0, and Read treats any nonzero value as true, so a 2
            // would read back as true.
            pb_.Write(frequired ? 1 : 0);
            pb_.WriteStringWithLen(fdefault);
        }

        internal static RequiredFieldInfo Read(PacketBuffer pb_)
        {
            // The ReadInt32 sits between the two strings, matching Write.
            return new RequiredFieldInfo { ftag = pb_.ReadStringWithLen(), frequired = pb_.ReadInt32() != 0, fdefault = pb_.ReadStringWithLen() };
        }
    }

    /// <summary>
    /// A portal user of the compendium.
    /// </summary>
    public class UserInfo
    {
    }

    /// <summary>
    /// A relationship: its id, its code and its description.
    /// </summary>
    public class RelationshipInfo
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
    }
}

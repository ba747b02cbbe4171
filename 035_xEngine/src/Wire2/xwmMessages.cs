using System;
using System.Collections.Generic;

namespace xEngine.Framework
{
    /// <summary>
    /// An e-mail with its report attachment (the BinaryBlob holds a serialized xEmail), queued for
    /// the e-mail connector.
    /// </summary>
    public class xwmEmail : xWireMessageBase
    {
        public override kvMessageType MessageType { get { return kvMessageType.Email; } }
    }

    /// <summary>
    /// Label printer commands for a remote printer, in the StringBlob.
    /// </summary>
    public class xwmPrint : xWireMessageBase
    {
        public override kvMessageType MessageType { get { return kvMessageType.xwmPrint; } }
    }

    /// <summary>
    /// An instrument order (ASTM text in the BinaryBlob).
    /// </summary>
    public class xwmOrder : xWireMessageBase
    {
        public override kvMessageType MessageType { get { return kvMessageType.xwmOrder; } }
    }

    /// <summary>
    /// Results for a host (HL7 text in the BinaryBlob), or a report for a remote printer or fax.
    /// </summary>
    public class xwmResults : xWireMessageBase
    {
        public override kvMessageType MessageType { get { return kvMessageType.xwmResults; } }
    }

    /// <summary>
    /// Billing for a host (HL7 DFT text in the BinaryBlob).
    /// </summary>
    public class xwmBilling : xWireMessageBase
    {
        public override kvMessageType MessageType { get { return kvMessageType.xwmBilling; } }
    }

    /// <summary>
    /// Admission, discharge and transfer for a host (HL7 ADT text in the BinaryBlob).
    /// </summary>
    public class xwmADT : xWireMessageBase
    {
        public override kvMessageType MessageType { get { return kvMessageType.xwmADT; } }
    }

    /// <summary>
    /// Results for a web portal client (HL7 text in the BinaryBlob).
    /// </summary>
    public class xwmPortalResults : xWireMessageBase
    {
        public Guid ClientUid { get; set; }
        public kvStatusCode StatusCode { get; set; }

        public override kvMessageType MessageType { get { return kvMessageType.xwmPortalResults; } }

        protected override void WriteBody(PacketBuffer pb_)
        {
            base.WriteBody(pb_);
            pb_.Write(ClientUid);
            pb_.Write((int)StatusCode);
        }

        protected override void ReadBody(PacketBuffer pb_)
        {
            base.ReadBody(pb_);
            ClientUid = pb_.ReadGuid();
            StatusCode = (kvStatusCode)pb_.ReadInt32();
        }
    }

    /// <summary>
    /// A web portal client's start-up data: its orderable tests, races and authorized physicians.
    /// </summary>
    public class xwmWebPortalInit : xWireMessageBase
    {
        public Guid ClientUid { get; set; }
        public List<TestInfo> OrderableTests { get; set; } = new List<TestInfo>();
        public List<RaceInfo> Races { get; set; } = new List<RaceInfo>();
        public List<PhysicianInfo> AuthorizedPhysicians { get; set; } = new List<PhysicianInfo>();

        public override kvMessageType MessageType { get { return kvMessageType.xwmWebPortalInit; } }

        protected override void WriteBody(PacketBuffer pb_)
        {
            base.WriteBody(pb_);
            pb_.Write(ClientUid);
            WireList.Write(pb_, OrderableTests, (pb, t) => t.Write(pb));
            WireList.Write(pb_, Races, (pb, r) => r.Write(pb));
            WireList.Write(pb_, AuthorizedPhysicians, (pb, p) => p.Write(pb));
        }

        protected override void ReadBody(PacketBuffer pb_)
        {
            base.ReadBody(pb_);
            ClientUid = pb_.ReadGuid();
            OrderableTests = WireList.Read(pb_, TestInfo.Read);
            Races = WireList.Read(pb_, RaceInfo.Read);
            AuthorizedPhysicians = WireList.Read(pb_, PhysicianInfo.Read);
        }
    }

    /// <summary>
    /// The compendium a web portal client installs: orderable tests, billing types, ICD codes,
    /// medications, races, relationships, authorized physicians, required fields and users.
    /// </summary>
    public class xwmInfoResponse : xWireMessageBase
    {
        public Guid ClientUid { get; set; }
        public kvStatusCode StatusCode { get; set; }
        public kvCommandCode ResponseCode { get; set; }
        public List<TestInfo> OrderableTests { get; set; } = new List<TestInfo>();
        public List<BillingInfo> BillingType { get; set; } = new List<BillingInfo>();
        public List<IcdInfo> Icd { get; set; } = new List<IcdInfo>();
        public List<string> medications { get; set; } = new List<string>();
        public List<RaceInfo> Races { get; set; } = new List<RaceInfo>();
        public List<string> Relationships { get; set; } = new List<string>();
        public List<PhysicianInfo> AuthorizedPhysicians { get; set; } = new List<PhysicianInfo>();
        public List<RequiredFieldInfo> requiredFields { get; set; } = new List<RequiredFieldInfo>();
        public List<UserInfo> userInfo { get; set; } = new List<UserInfo>();

        public override kvMessageType MessageType { get { return kvMessageType.xwmInfoResponse; } }

        protected override void WriteBody(PacketBuffer pb_)
        {
            base.WriteBody(pb_);
            pb_.Write(ClientUid);
            pb_.Write((int)StatusCode);
            pb_.Write((int)ResponseCode);
            WireList.Write(pb_, OrderableTests, (pb, t) => t.Write(pb));
            WireList.Write(pb_, BillingType, (pb, b) => b.Write(pb));
            WireList.Write(pb_, Icd, (pb, i) => i.Write(pb));
            WireList.Write(pb_, medications, (pb, m) => pb.WriteStringWithLen(m));
            WireList.Write(pb_, Races, (pb, r) => r.Write(pb));
            WireList.Write(pb_, Relationships, (pb, r) => pb.WriteStringWithLen(r));
            WireList.Write(pb_, AuthorizedPhysicians, (pb, p) => p.Write(pb));
            WireList.Write(pb_, requiredFields, (pb, f) => f.Write(pb));
            WireList.Write(pb_, userInfo, (pb, u) => { });
        }

        protected override void ReadBody(PacketBuffer pb_)
        {
            base.ReadBody(pb_);
            ClientUid = pb_.ReadGuid();
            StatusCode = (kvStatusCode)pb_.ReadInt32();
            ResponseCode = (kvCommandCode)pb_.ReadInt32();
            OrderableTests = WireList.Read(pb_, TestInfo.Read);
            BillingType = WireList.Read(pb_, BillingInfo.Read);
            Icd = WireList.Read(pb_, IcdInfo.Read);
            medications = WireList.Read(pb_, pb => pb.ReadStringWithLen());
            Races = WireList.Read(pb_, RaceInfo.Read);
            Relationships = WireList.Read(pb_, pb => pb.ReadStringWithLen());
            AuthorizedPhysicians = WireList.Read(pb_, PhysicianInfo.Read);
            requiredFields = WireList.Read(pb_, RequiredFieldInfo.Read);
            userInfo = WireList.Read(pb_, pb => new UserInfo());
        }
    }

    /// <summary>
    /// Lists in a message body: the count, then each item.
    /// </summary>
    internal static class WireList
    {
        public static void Write<T>(PacketBuffer pb_, List<T> list_, Action<PacketBuffer, T> write_)
        {
            if (list_ == null)
            {
                pb_.Write(0);
                return;
            }
            pb_.Write(list_.Count);
            foreach (T item in list_)
                write_(pb_, item);
        }

        public static List<T> Read<T>(PacketBuffer pb_, Func<PacketBuffer, T> read_)
        {
            int count = pb_.ReadInt32();
            List<T> list = new List<T>(count);
            for (int i = 0; i < count; i++)
                list.Add(read_(pb_));
            return list;
        }
    }
}

/*
 * Defines an order record whose values sit in container fields, with an ICD list and an output
 * list of oolist entries created by initializers. Clone builds a new Order and moves values across
 * with Set(Get()), so the copy has its own containers; Sample.Clone calls it for each order in a
 * sample. The constructor sets status to New, and because Clone goes through it, every clone
 * starts as New.
 */
using System.Collections.Generic;

namespace peldaBex
{
    public class Order
    {
        /// <summary>
        /// containerGUID is a plain string rather than a container, so it is read and written
        /// directly.
        /// </summary>
        public string containerGUID;
        public NullableInt32Container o_id = new NullableInt32Container();
        public NullableInt32Container o_containerid = new NullableInt32Container();
        public StringContainer o_status = new StringContainer();
        public DateTimeContainer o_dtordered = new DateTimeContainer();
        public BoolConverter o_collected = new BoolConverter();
        public NullableInt32Container o_orderedby = new NullableInt32Container();
        public DateTimeContainer o_dtcollected = new DateTimeContainer();
        public NullableInt32Container o_collectedby = new NullableInt32Container();
        public DateTimeContainer o_dtstarted = new DateTimeContainer();
        public NullableInt32Container o_startedby = new NullableInt32Container();
        public DateTimeContainer o_dtverified = new DateTimeContainer();
        public NullableInt32Container o_verifyedby = new NullableInt32Container();
        public DateTimeContainer o_dtedited = new DateTimeContainer();
        public NullableInt32Container o_editedby = new NullableInt32Container();
        public NullableInt32Container o_sid = new NullableInt32Container();
        public NullableInt32Container o_testid = new NullableInt32Container();
        public StringContainer o_vid = new StringContainer();
        public BoolConverter o_billed = new BoolConverter();
        public DateTimeContainer o_dtbilled = new DateTimeContainer();
        public BoolConverter o_reviewed = new BoolConverter();
        public DateTimeContainer o_dtreviewed = new DateTimeContainer();
        public NullableInt32Container o_reviewedby = new NullableInt32Container();

        /// <summary>
        /// Both lists are created per instance, so a new Order always has list objects for ICD
        /// codes and oolist entries.
        /// </summary>
        public ABList<ICD> ICDlist = new ABList<ICD>();
        public List<oolist> OutList = new List<oolist>();

        public Order()
        {
            status = eStatus.New;
        }

        /// <summary>
        /// Copies 19 container values into the new Order's fresh containers. The copy's ICD and
        /// output lists are the separate ones made by its own initializers.
        /// </summary>
        public Order Clone()
        {
            // deep copy
            var o = new Order();
            o.o_containerid.Set(o_containerid.Get());
            o.o_status.Set(o_status.Get());
            o.o_dtordered.Set(o_dtordered.Get());
            o.o_orderedby.Set(o_orderedby.Get());
            o.o_dtcollected.Set(o_dtcollected.Get());
            o.o_collectedby.Set(o_collectedby.Get());
            o.o_dtstarted.Set(o_dtstarted.Get());
            o.o_startedby.Set(o_startedby.Get());
            o.o_dtverified.Set(o_dtverified.Get());
            o.o_verifyedby.Set(o_verifyedby.Get());
            o.o_dtedited.Set(o_dtedited.Get());
            o.o_sid.Set(o_sid.Get());
            o.o_testid.Set(o_testid.Get());
            o.o_vid.Set(o_vid.Get());
            o.o_billed.Set(o_billed.Get());
            o.o_dtbilled.Set(o_dtbilled.Get());
            o.o_reviewed.Set(o_reviewed.Get());
            o.o_dtreviewed.Set(o_dtreviewed.Get());
            o.o_reviewedby.Set(o_reviewedby.Get());

            return o;
        }

        /// <summary>
        /// status is an auto-property set by the constructor, so changing it on a clone does not
        /// affect the source.
        /// </summary>
        public eStatus status { get; set; }
    }
}

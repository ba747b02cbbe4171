/*
 * Pairs a cup id string with the id of an instrument.
 */
namespace peldaBex {
    public class InstrumentCup {
        public StringContainer cup_id = new StringContainer();
        public NullableInt32Container inst_id = new NullableInt32Container();
    }
}

/*
 * Produces the rest of an interleaved stream. Forcing takes theForzable's stream first and
 * interleaves it with stream1's remaining promise, which swaps the two sources at each step.
 */
namespace Zenletia.Kablok.Runtime.evaluator.streams.promises {
    public class InterleavePromise : Promise {

        private Flowable stream1;
        private Forzable theForzable;

        public InterleavePromise(Flowable stream1, Forzable theForzable) {
            this.stream1 = stream1;
            this.theForzable = theForzable;
        }

        public override Flowable force() {
            Flowable f = theForzable.force();
            return f.interleave(stream1.prom());
        }
    }
}

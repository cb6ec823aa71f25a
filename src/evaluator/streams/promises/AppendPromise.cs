/*
 * Continues an appended stream lazily. Each force steps one element along first, and last is
 * forced only when first is exhausted.
 */
namespace Zenletia.Kablok.Runtime.evaluator.streams.promises {

    public class AppendPromise : Promise {

        private Flowable first;
        private Forzable last;

        public AppendPromise(Flowable first, Forzable last) {
            this.first = first;
            this.last = last;
        }

        public override Flowable force() {
            // A new AppendPromise for each element keeps the remainder deferred.
            Flowable t = first.tail();
            if (t == KStream.theEmptyStream) {
                return last.force();
            }
            return new KStream(t.getHead(), new AppendPromise(t, last));
        }
    }
}

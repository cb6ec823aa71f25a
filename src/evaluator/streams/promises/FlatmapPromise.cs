/*
 * Resumes a flatmap after the element held in flow. Forcing applies func's flatmap to flow's tail,
 * or ends the stream when there is no tail.
 */
namespace Zenletia.Kablok.Runtime.evaluator.streams.promises {
    using Zenletia.Kablok.Runtime.parser.sexpressions;

    public class FlatmapPromise : Promise {
        
        private InternalFunction func;
        private Flowable flow;

        public FlatmapPromise(InternalFunction func, Flowable flow) {
            this.func = func;
            this.flow = flow;
        }

        public override Flowable force() {
            Flowable tail = flow.tail();
            if (tail == KStream.theEmptyStream) {
                return KStream.theEmptyStream;
            }
            return tail.flatmap(func);
        }
    }
}

/*
 * Maps func over the rest of flow lazily. Forcing maps the tail, and the empty stream's map ends
 * the result.
 */
namespace Zenletia.Kablok.Runtime.evaluator.streams.promises {
    using Zenletia.Kablok.Runtime.parser.sexpressions;

    public class MapPromise : Promise {

        private InternalFunction func;
        private Flowable flow;
        
        public MapPromise(InternalFunction func, Flowable flow) {
            this.func = func;
            this.flow = flow;
        }

        public override Flowable force() {
            Flowable tail = flow.tail();
            return tail.map(func);
        }
    }
}

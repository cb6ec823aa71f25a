/*
 * Presents an already evaluated Compound list as a lazy stream, one cons cell per force.
 */
namespace Zenletia.Kablok.Runtime.evaluator.streams.promises {
    using Zenletia.Kablok.Runtime.parser.sexpressions.compounds;

    public class EvaluatedPromise : Promise {

        private Compound aCompound;

        public EvaluatedPromise(Compound aCompound) {
            this.aCompound = aCompound;
        }

        public override Flowable force() {
            Compound nextCompound = aCompound.getCdr();
            
            // An empty list or a last cell ends the stream. For (a b), forcing from the first cell
            // gives b, then the end.
            if ((aCompound == Compound.nil) || (nextCompound == Compound.nil)) {
                return KStream.theEmptyStream;
            }
            return new KStream(nextCompound.getCar(), new EvaluatedPromise(nextCompound));
        }
    }
}

/*
 * Base of deferred stream tails; KStream.tail forces instances of it and replaces them.
 */
namespace Zenletia.Kablok.Runtime.evaluator.streams.promises {
    public abstract class Promise : Forzable {

        public abstract Flowable force();
    }
}

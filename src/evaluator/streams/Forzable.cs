namespace Zenletia.Kablok.Runtime.evaluator.streams
{
	/**<p>
	 * This interface represents a class, or primitive capable of promising to evaluate
	 * a Stream when needed. In other words, when we want to access the tail of the streamIt's where we'll use this promise.
	 * </p>*/
	  public  interface Forzable
	{
		/**<p>
		* Method that corresponds to a promise of tail, it will be invoked and will evaluate and return the tail of the stream.</p>
		* @return the second KStream or tail of the fields or elements created for only one evaluation before.
		*/
		Flowable force();

	}
}

/*
 * Lets code that needs IEnumerator<T> consume a non-generic IEnumerator, forwarding every call to
 * the inner enumerator.
 */
using System.Collections;
using System.Collections.Generic;

internal static class EnumeratorAdapter
{
	public static IEnumerator<T> ToGenericEnumerator<T>( IEnumerator enumerator )
	{
		return new GenericEnumeratorWrapper<T>( enumerator );
	}

	private class GenericEnumeratorWrapper<T> : IEnumerator<T>
	{
		private readonly IEnumerator innerEnumerator;

		public GenericEnumeratorWrapper( IEnumerator innerEnumerator )
		{
			this.innerEnumerator = innerEnumerator;
		}

		public void Dispose()
		{
		}

		public bool MoveNext()
		{
			return this.innerEnumerator.MoveNext();
		}

		public void Reset()
		{
			this.innerEnumerator.Reset();
		}

		T IEnumerator<T>.Current
		{
			// The cast runs on each read, so an element that is not a T throws here, not at wrap
			// time.
			get { return (T)this.innerEnumerator.Current; }
		}

		object IEnumerator.Current
		{
			get { return this.innerEnumerator.Current; }
		}
	}
}

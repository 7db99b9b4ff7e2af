/*
 * Copies a char array into an ArrayList of boxed chars, keeping their order; a null array throws
 * in the constructor, and Dispose clears the list and drops it.
 */
using System;
using System.Collections;

namespace Internal.Hpgl
{
	internal class CharMap: System.IDisposable
	{
		public System.Collections.ArrayList Signs;
		public CharMap(char[] signs)
		{
			this.Signs = new ArrayList();
			this.Signs.Clear();
				for (int i = 0; i < signs.Length; i++)
					this.Signs.Add(signs[i]);
		}

		public void Dispose()
		{
			if(this.Signs!=null)
    		this.Signs.Clear();

			this.Signs= null;
		}
	}
}

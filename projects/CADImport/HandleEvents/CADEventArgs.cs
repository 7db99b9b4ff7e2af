/*
 * Callback that reports a handle type name, its IntPtr value and a current count.
 */
using System;

namespace HandleEvents
{
	internal delegate void HandleCountChangedHandler(string handleType, IntPtr handleValue, int currentHandleCount);
}

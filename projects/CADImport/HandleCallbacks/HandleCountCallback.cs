/*
 * Callback reporting a handle's type, its value and the current handle count.
 */
using System;

namespace HandleCallbacks
{
    internal delegate void HandleCountCallback(string handleType, IntPtr handleValue, int currentHandleCount);
}

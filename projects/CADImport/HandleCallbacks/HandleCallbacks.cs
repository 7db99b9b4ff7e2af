using System;
using CADImport;
using CADImport.Extensions.WinApiModule.Mailer.MAPI32;
namespace HandleCallbacks;

/// <summary>
/// Reports one handle by type and value, along with the current handle count.
/// </summary>
internal delegate void HandleCallback(string handleType, nint handleValue, int currentHandleCount);

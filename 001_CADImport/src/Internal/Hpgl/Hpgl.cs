using System.Collections;
using CADImport;
using CADImport.CADImportForms;
namespace Internal.Hpgl;

internal delegate void SenderNotifier(object Sender);

internal delegate void CommandCallback(char cmd, bool rel, int param);

/// <summary>
/// Copies bytes from src into a caller-supplied ArrayList.
/// </summary>
internal delegate void ArrayCopyCallback(byte[] src, ArrayList dst);

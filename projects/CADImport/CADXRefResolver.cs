/*
 * Callback given a CADXRef and a file name; it returns a bool and sets AIsResolve by reference.
 */
using System.ComponentModel.Design;
using System.Drawing.Drawing2D;
namespace CADImport
{
public delegate bool CADXRefResolver(CADXRef AXref, string AFileName, ref bool AIsResolve);
}

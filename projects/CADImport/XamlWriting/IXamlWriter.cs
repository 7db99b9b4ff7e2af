/*
 * Opens and closes named XAML elements, each call returning a bool.
 */
namespace XamlWriting
{
    internal interface IXamlWriter
    {
        bool BeginContainer(string shapeName, bool isInner, params string[] values);

        bool EndContainer(string shapeName);
    }
}

/*
 * Bundles font, paragraph and position data for a piece of text. Clone copies it field by field,
 * and Dispose releases the paragraph.
 */
using System;
using CADImport;

namespace BSplines
{
    [Serializable]
    class TextState : ICloneable, IDisposable
    {
        public FontParams Font;
        public bool IsEnabled;
        public CAD2DPoint Position;
        public ParagraphParams Paragraph;
        public CADImport.CADTextPos TextPosition;

        #region ICloneable Members

        /// <summary>
        /// This is a shallow copy. Paragraph is a struct and is copied by value, but its tabs array
        /// stays shared with the original.
        /// </summary>
        public object Clone()
        {
            TextState state = new TextState();
            state.Font = Font;
            state.IsEnabled = IsEnabled;
            state.Position = Position;
            state.Paragraph = Paragraph;
            state.TextPosition = TextPosition;
            return state;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            CADConst.DisposeObject(Paragraph);
        }

        #endregion
    }
}

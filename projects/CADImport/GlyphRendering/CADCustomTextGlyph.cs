/*
 * GlyphCache wraps every Glyph of one TextGlyph in a custom glyph type T. It does this eagerly
 * when it is built, and later for any code first seen through its indexer. GlyphTextPainter keeps
 * one such cache per TextGlyph. Its Draw method walks the text one character at a time and hands
 * each outline to a CADPainter at a running x offset. The matrix given to Draw is kept in a field
 * for the whole call, and strikeout and underline are added afterwards as lines spanning the total
 * advance.
 */
namespace GlyphRendering
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;

	using CADImport;
	using CADImport.Extensions;
	using CADImport.Extensions.TTFGDI32Module;

	
	/// <summary>
	/// —одержит коллекцию объектов пользовательского класса для спец.обработки символов
	/// </summary>
	internal class GlyphCache<T> where  T : CADCustomGlyph,new()
    {
	    protected TextGlyph textGlyph;
        protected Dictionary<uint, T> glyphs;

        /// <summary>
        /// коллекция символов
        /// </summary>        
        public Dictionary<uint, T> VisualGlyphCollection
	    {
		    get
		    {
			    return glyphs;
		    }
		    
	    }

        /// <summary>
        /// конструктор
        /// </summary>        
        public GlyphCache(TextGlyph textGlyph)
	    {
            glyphs = new Dictionary<uint, T>();
		    this.textGlyph = textGlyph;
            // Copies every glyph already loaded in the TextGlyph, keyed by the same code.
            Dictionary<uint, Glyph>.Enumerator enumerator = textGlyph.GlyphCollection.GetEnumerator();
            while (enumerator.MoveNext())
            {
                T custGlyph = new T();
                custGlyph.SetGlyph(enumerator.Current.Value);
                glyphs.Add(enumerator.Current.Key, custGlyph);
            }
        }

        /// <summary>
        /// добавление в glyphcollection, если его там не было
        /// </summary>        
        public T CreateGlyph(uint symbol, Glyph gdiGlyph)
	    {
		    T g = new T();
		    g.SetGlyph(gdiGlyph);
		    
		    // Dictionary.Add throws on a duplicate code, so call this only for codes not yet
		    // cached, as the indexer does.
		    glyphs.Add(symbol, g);
		    return g;
	    }

        /// <summary>
        /// индексатор
        /// </summary>        
        public T this[uint index]
	    {
		    get
		    {
                T result = null;
			    result = null;
			    // A miss leaves result null, so the glyph is built from textGlyph[index] and
			    // stored; the next lookup for that code hits the dictionary.
			    glyphs.TryGetValue(index, out result);
			    if (result == null)
			    {
				    result = CreateGlyph(index, textGlyph[index]);
			    }
			    return result;
		    }
		    
	    }
    }

    internal abstract class TextPainter : IDisposable
	{
        public abstract void Draw(string text, TextGlyph textGlyph, FontStyle fStyle, CADMatrix aMatrix);
        public virtual void Dispose()
        {
        }

        protected TextPainter()
        {
        }
    }

    /// <summary>
    /// T is the cached glyph wrapper, and U is the element type the painter collects for the
    /// triangles.
    /// </summary>
    internal class GlyphTextPainter<T, U> : TextPainter where T : CADCustomGlyph, new() where U : new()
    {
	    /// <summary>
	    /// finishing methods for the class instance
	    /// </summary>
	    public override void Dispose()
	    {
		    painter = null;
		    transform = null;
	    }

        protected CADMatrix transform;
	    protected CADPainter<U> painter;
        protected Dictionary<TextGlyph, GlyphCache<T>> glyphCaches;

        /*
         * —оздание экземпл€ра графических функций рисовани€
        */
        /// <summary>
        /// конструктор
        /// </summary>        
        public GlyphTextPainter(CADPainter<U> painter)
	    {
		    this.painter = painter;
            glyphCaches = new Dictionary<TextGlyph, GlyphCache<T>>();
        }

        /// <summary>
        /// индексатор
        /// </summary>      
        public GlyphCache<T> this[TextGlyph index]
	    {
		    get
		    {
			    return GetGlyphFont(index);
		    }
		    
	    }

        /// <summary>
        /// добавление в кэш-пам€ть, если их там не было
        /// </summary>        
        private GlyphCache<T> GetGlyphFont(TextGlyph textGlyph)
	    {
            GlyphCache<T> gx = null;
		    
		    // Builds a cache the first time a TextGlyph is asked for, and reuses it after that.
		    if (!glyphCaches.TryGetValue(textGlyph, out gx))
		    {
			    gx = new GlyphCache<T>(textGlyph);
			    
			    glyphCaches.Add(textGlyph, gx);
		    }
		    return gx;
	    }

        /// <summary>
        /// draws the text with the cached glyphs
        /// </summary>        
        public override void Draw(string text, TextGlyph textGlyph, FontStyle fStyle, CADMatrix aMatrix)
	    {
		    // Kept for the whole call, and each glyph's outline is placed with it.
		    transform = aMatrix;

            GlyphCache<T> gx = this[textGlyph];

		    
		    double lastXPos = 0;
            // These are only starting capacities scaled by the text length; e.g. 10 characters
            // start at 20, 50 and 1200 slots.
            DynamicArray<U> dummyTriangles = new DynamicArray<U>(text.Length << 1);
            DynamicArray<U> aTriangles = new DynamicArray<U>(5*text.Length);
            DynamicArray<int> indices = new DynamicArray<int>(text.Length * 2 * 60);
		    for (int i = 0; i < text.Length; i++)
		    {
                // Each UTF-16 char is looked up on its own, so a surrogate pair yields two
                // separate glyph codes.
                T a_gDIGlyph = gx[(uint)text[i]];
                painter.AddCollection(dummyTriangles, indices, a_gDIGlyph.Glyph.Outline, transform, lastXPos);



                ApplyTriangleData(aTriangles, a_gDIGlyph, lastXPos);
				// The pen advances by each glyph's box width; e.g. widths 10 and 12 put the second
				// glyph at 10 and leave lastXPos at 22, which becomes the length of the decoration
				// lines.
				lastXPos += a_gDIGlyph.Glyph.gSize.Width;
		    }

		    // Hands over the triangles gathered by ApplyTriangleData once every glyph is placed;
		    // the base hook adds none.
		    painter.AddCollection(dummyTriangles, indices, aTriangles);

		    // Strikeout is drawn with DrawMidline, placed at mid-height between glyph
		    // metrics.
		    if ((fStyle & FontStyle.Strikeout) > 0)
            {
            	DrawMidline(lastXPos, aMatrix, textGlyph);

            };
		    
		    if ((fStyle & FontStyle.Underline) > 0)
		    {      	
                DrawUnderline(lastXPos, aMatrix, textGlyph);
            };
      
		    aTriangles = null;
		    dummyTriangles.Clear();
		    dummyTriangles = null;
	    }

        /// <summary>
        /// adds the triangle data of the glyph
        /// </summary>
        protected virtual void ApplyTriangleData(DynamicArray<U> triangles, T gdiGlyph, double horizOffset)
        {
        }

        /// <summary>
        /// draws a line above the text
        /// </summary>
        protected void DrawOverline(double textWidth, CADMatrix matrix, TextGlyph textGlyph)
	    {
		    Glyph ch0 = this[textGlyph][53].Glyph;                      // '5'
		    Glyph chp = this[textGlyph][100].Glyph;                     // 'd'
		    Glyph chd = this[textGlyph][103].Glyph;                     // 'g'
		    
            // Adds to the top of '5' the gap between the bottoms of 'd' and 'g'; e.g. 30 + 0 -
            // (-8) gives 38.
            double yPos = (ch0.gSize.top + chp.gSize.bottom - chd.gSize.bottom);

            painter.AddLine(0, yPos, textWidth, yPos, matrix);
        }

        /// <summary>
        /// имитаци€ рисовани€ переcтреченного текста
        /// </summary>
        protected void DrawMidline(double textWidth, CADMatrix matrix, TextGlyph textGlyph)
	    {
		    Glyph ch = this[textGlyph][81].Glyph;         // 'Q'
		    Glyph chd = this[textGlyph][121].Glyph;       // 'y'


            // Sits halfway between the top of 'Q' and the bottom of 'y'; e.g. 30 and -8 give 11.
            double yPos = ((ch.gSize.top + chd.gSize.bottom)*0.5);

            painter.AddLine(0, yPos, textWidth, yPos, matrix);
        }

       
        /// <summary>
        /// имитаци€ рисовани€ подчеркнутого текста
        /// </summary>
        protected void DrawUnderline(double textWidth, CADMatrix matrix, TextGlyph textGlyph)
	    {
		    Glyph chd = this[textGlyph][121].Glyph;     // 'y'

            // Placed at the bottom of 'y'; like the other decorations, it runs from x 0 to
            // textWidth and is mapped by the given matrix.
            double yPos = (chd.gSize.bottom);

            painter.AddLine(0, yPos, textWidth, yPos, matrix);
        }
    }
}

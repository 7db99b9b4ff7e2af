using System;
using System.Collections;
using System.Drawing;
using CADImport;

namespace CadText
{
	/// <summary>
	/// Binary serialization needs every field that is not marked NonSerialized to be of a
	/// serializable type, including converter and entity.
	/// </summary>
	[Serializable]
	internal class TextEntityState
	{
		private const char Backslash = '\\';
		private const char Pipe = '|';
		private const char Semicolon = ';';
		private const char OpenBrace = '{';
		private const char CloseBrace = '}';
		private const char Space = ' ';
		private const char Caret = '^';
		private const char Comma = ',';
		private const char Dot = '.';
		private const char Percent = '%';
		private const float DefaultFactor = 0.083330266f;
		public CADConverter converter;
		public CADEntity entity;
		public double textWidth;
		public FontParams fontParams;
		public bool isFlagged;
		public int lineCount;
		public double spacing;
		public int colorIndex;
		public ArrayList stackedParts;
		public ArrayList lines;
		public CAD2DPoint insertPoint;
		public CADMText mtext;
		public string text;
		public TextFormat formatting;
		public ArrayList runs;
		public Color color;
		private bool flagA;
		private bool flagB;
		private double storedValue;
		private System.Collections.Generic.List<double> valueStack;
		private System.Collections.Generic.List<float> sizeStack;
		private System.Collections.Generic.List<Color> colorStack;
		private bool stateA;
		private bool stateB;
		private bool stateC;
		private bool stateD;
		private bool stateE;
		private int stateIndex;
		internal int groupCount;
		/// <summary>
		/// The three stacks start with a capacity of one. stateC is not set here and keeps the
		/// field default of false. text, runs, mtext and similar fields stay null until a caller
		/// fills them.
		/// </summary>
		public TextEntityState( CADConverter conv )
		{
			lines	= new ArrayList();
			stackedParts = new ArrayList();
			valueStack = new System.Collections.Generic.List<double>(1);
			sizeStack = new System.Collections.Generic.List<float>(1);
			colorStack = new System.Collections.Generic.List<Color>(1);
			stateA		= false;
			stateB		= false;
			stateD		= false;
			stateE		= false;
			stateIndex		= 0;
			groupCount					= 0;
			converter				= conv;
		}
	}
}

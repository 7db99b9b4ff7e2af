using System;

namespace CadText
{
	/// <summary>
	/// The formatting of the MText run being parsed (TextEntityState.formatting). It is stored
	/// with the state, so it is serializable like every other field of TextEntityState; nothing
	/// reads members of it yet.
	/// </summary>
	[Serializable]
	internal class TextFormat
	{
	}
}

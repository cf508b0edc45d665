using UnityEngine;

namespace DALTETEC.Core
{
	/// <summary>
	/// One step of Image.Blit. A negative sourceRect height reads the source upside down.
	/// </summary>
	public class BlitOp
	{
		public BlitOpType type;
		public Texture source;
		public Rect sourceRect;
		public Rect destRect;
	}
}

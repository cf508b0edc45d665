using UnityEngine;

namespace DALTETEC.Core
{
	/// <summary>
	/// A render target of fixed size that textures are composited into (liveries, decals, tyre
	/// sidewalls); texture is the result, to be put on a material.
	/// </summary>
	public class Image
	{
		public Rect rect;
		public bool useMipMap;
		public Texture2D texture;

		public Image(int width, int height)
		{
			rect = new Rect(0f, 0f, width, height);
			texture = new Texture2D(width, height);
		}

		/// <summary>
		/// Draws the operations in order into texture. Textures carry no pixel data in this
		/// build, so only the size and the settings of texture are kept.
		/// </summary>
		public void Blit(BlitOp[] ops)
		{
		}

		public void Dispose()
		{
			if (texture != null)
				Object.Destroy(texture);
			texture = null;
		}
	}
}

namespace DALTETEC.Core
{
	public enum BlitOpType
	{
		/// <summary>Copies the source rect over the destination rect.</summary>
		Default,
		/// <summary>Uses the source as a mask for what is already in the destination rect.</summary>
		DecalBlit,
	}
}

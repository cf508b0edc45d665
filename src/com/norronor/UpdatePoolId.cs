namespace com.norronor{
	/// <summary>
	/// Constants to hold the id of each update pool.
	/// </summary>
	public class UpdatePoolId
	{
		/// <summary>
		/// The none value.
		/// </summary>
		public const int NONE			=	-1;
		
		/// <summary>
		/// The update pool id.
		/// </summary>
		public const int UPDATE			=	 0;
		
		/// <summary>
		/// The late update pool id.
		/// </summary>
		public const int LATE_UPDATE	=	 1;
		
		/// <summary>
		/// The end of frame pool id.
		/// </summary>
		public const int END_OF_FRAME	=	 2;
	}
}

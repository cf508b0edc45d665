namespace DALTETEC.UI
{
	/// <summary>
	/// Base of an interface driven as a state machine of pages: each page is an integer state
	/// with enter, exec and exit functions. It starts in state -1; the owner calls Update once a
	/// frame.
	/// </summary>
	public class UIController : DALTETEC.Core.FSM.Object<UIController, int>
	{
		public UIController() : base(-1)
		{
		}
	}
}

/*
 * Four panel states: Show, Hide, ToggleIn and ToggleOut.
 */
namespace uGUIPanelManager
{
	public enum PanelState
	{
		Show,
		Hide,
		ToggleIn,
		ToggleOut
	}
}

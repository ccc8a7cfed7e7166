/*
 * Identifies the actions that action tokens record; only the rewarded display exists.
 */
namespace AlreNor.Services.Security
{
	public enum ACTION_ID
	{
		DISPLAY_REWARDED
	}
}

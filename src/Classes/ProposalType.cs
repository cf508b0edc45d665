/*
 * Lists the proposal kinds: challenges, special events, talking, garage looks, fixing, buying,
 * respect and cash-in.
 */
namespace Classes
{
	public enum ProposalType
	{
		NONE,
		JOIN_CHALLENGE,
		CHALLENGE,
		SHOWDOWN,
		SPECIAL_FIRERING,
		SPECIAL_SLALOM,
		SPECIAL_CRASH,
		SPECIAL_TWOWHEELS,
		SPECIAL_DRIFT,
		SPECIAL_TIMEATTACK,
		SPECIAL_BONUS,
		SPECIAL_RAMP,
		TALK,
		TALK_STATIC,
		LOOK_GARAGE,
		FIX,
		BUY,
		BUY_CAR,
		RESPECT,
		CASH_IN
	}
}

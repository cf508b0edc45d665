/*
 * Declares award operations, each keyed by an unsigned award id.
 */
namespace com.norronor
{
    public interface IAwardsService
    {
        void ShowAward(uint awardId);
        void GiveAward(uint awardId);
        void HasAward(uint awardId);
    }
}

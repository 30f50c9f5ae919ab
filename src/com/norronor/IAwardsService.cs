using UnityEngine;

namespace com.norronor
{
    /// <summary>
    /// Award operations are keyed by a numeric award id. HasAward returns nothing.
    /// </summary>
    public interface IAwardsService
    {
        void ShowAward(uint awardId);
        void GiveAward(uint awardId);
        void HasAward(uint awardId);
    }
}

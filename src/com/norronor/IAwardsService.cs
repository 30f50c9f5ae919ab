using UnityEngine;

namespace com.norronor
{
    /// <summary>
    /// Award operations are keyed by a numeric award id.
    /// </summary>
    public interface IAwardsService
    {
        void ShowAward(uint awardId);
        void GiveAward(uint awardId);
        bool HasAward(uint awardId);
    }
}

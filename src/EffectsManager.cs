/*
 * Spawns short-lived bonus effects: a bonus type is mapped to one of the prefab fields set on this
 * component, the prefab is instantiated at the requested position and the copy is destroyed after
 * five seconds.
 */
using UnityEngine;

public class EffectsManager : MonoBehaviour 
{
    #region Public Members

    public enum FxType
    {
        Money = 0,
        Time,
        Pack,
        Trick,
		MoneyAlternate
    }

    /// <summary>
    /// Message payload pairing the effect kind with the world position to spawn it at.
    /// </summary>
    public struct FxParams
    {
        public FxType type;
        public Vector3 position;

        public FxParams(FxType t, Vector3 p )
        {
            type = t;
            position = p;
        }
    }

    public GameObject  bonusMoney;
    public GameObject  bonusTime;
    public GameObject  bonusPack;
    public GameObject  bonusTrick;
	public GameObject  bonusMoneyAlternate;
	
    #endregion

    #region Public Methods

    /// <summary>
    /// Returns the prefab field for the given kind; a value outside the enum falls back to the
    /// money effect, and an unassigned field comes back as null.
    /// </summary>
    public GameObject GetEffect( FxType type )
    {
        switch (type)
        {
            case FxType.Money:
                return bonusMoney;
            case FxType.Time:
                return bonusTime;
            case FxType.Pack:
                return bonusPack;
            case FxType.Trick:
                return bonusTrick;
			case FxType.MoneyAlternate:
                return bonusMoneyAlternate;
            default:
                return bonusMoney;
        }
    }

    #endregion

    #region Private Methods
	
    private void PlayFx( FxParams parameters )
    {
        GameObject effect = GetEffect(parameters.type);

        // An unassigned prefab for this kind means no effect is shown.
        if (null == effect)
        {
            return;
        }
        
		// Uses the prefab's own rotation, so only the position varies per spawn.
		GameObject instance = Instantiate(effect, parameters.position, effect.transform.rotation) as GameObject;
		Destroy(instance, 5.0f);
    }

    #endregion
}

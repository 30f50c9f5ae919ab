/*
 * Breaks a pane of glass when the collider named PlayerGO enters its trigger. Each child of pieces
 * gets a Rigidbody with a random mass, a random spin and a push away from a point just above the
 * player, and then a sound, a particle effect and a camera shake follow. Awake records each
 * piece's starting local pose, and OnReset and OnRespawn remove the rigidbodies and put the pieces
 * back. The trigger is disabled after one break until one of those resets re-enables it.
 */
using UnityEngine;
using SBS.Math;

public class GlassesBehaviour : MonoBehaviour
{
    public GameObject pieces;
    public GameObject glassFx;

    /// <summary>
    /// Start poses captured in Awake, indexed by the number at the end of each piece's name.
    /// </summary>
    protected SBSMatrix4x4[] piecesTransforms = null;
    protected float speed = 0;
    protected GameObject[] piecesRef;

    protected float shiftValue;

    public float minMass = 5.0f, maxMass = 30.0f;


    void OnReset()
    {
        pieces.SetActiveRecursively(true);
        for (int i = 0; i < pieces.transform.childCount; ++i)
        {
            Transform p = pieces.transform.GetChild(i);
            // Removing the Rigidbody added on break keeps the restored pieces in place instead of
            // letting them fall again.
            Object.Destroy(p.gameObject.rigidbody);
            p.localPosition = piecesTransforms[i].position;
            p.localRotation = piecesTransforms[i].rotation;
        }
        gameObject.GetComponent<BoxCollider>().enabled = true;
    }

    void OnRespawn()
    {
        pieces.SetActiveRecursively(true);
        for (int i = 0; i < pieces.transform.childCount; ++i)
        {
            Transform p = pieces.transform.GetChild(i);
            Object.Destroy(p.gameObject.rigidbody);
            p.localPosition = piecesTransforms[i].position;
            p.localRotation = piecesTransforms[i].rotation;
        }
        gameObject.GetComponent<BoxCollider>().enabled = true;
    }

    void Awake()
    {
        if (pieces == null) return;
        piecesTransforms = new SBSMatrix4x4[pieces.transform.childCount];
        piecesRef = new GameObject[pieces.transform.childCount];
        for (int i = 0; i < pieces.transform.childCount; ++i)
        {
            Transform t = pieces.transform.GetChild(i);
            // Piece names end in _N, counting from 1, so a child named Piece_3 is stored at index
            // 2.
            int idx = int.Parse(t.name.Substring(t.name.LastIndexOf('_') + 1)) - 1;
            piecesTransforms[idx] = SBSMatrix4x4.TRS(t.localPosition, t.localRotation, Vector3.one);
            piecesRef[idx] = t.gameObject;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.collider.name == "PlayerGO")
        {
            for (int j = 0; j < pieces.transform.childCount; ++j)
            {
                GameObject piece = pieces.transform.GetChild(j).gameObject;

                // enable pysics
                piece.AddComponent<Rigidbody>();

                // choose mass
                piece.rigidbody.mass = Random.Range(minMass, maxMass);

                // Sets the inertia tensor from the mass, twice as large about z as about x and y;
                // a mass of 10 gives (5, 5, 10).
                piece.rigidbody.inertiaTensor = new Vector3(1, 1, 2) * piece.rigidbody.mass * 0.5f;

                // forces applied to glass:
                Vector3 glassToPlayer = other.gameObject.transform.position + new Vector3(0, 1, 0) - piece.rigidbody.position;
                // A random sideways jitter of up to one unit spreads the pieces so they do not all
                // fly the same way.
                glassToPlayer += Vector3.right * Random.Range(-1f, 1f);

                float Distance = glassToPlayer.magnitude;

                float invDistance = 1 / Distance;

                // direction to apply force
                Vector3 ImpactPointDirection = -glassToPlayer * invDistance;

                // position to apply force
                Vector3 ImpactPointApplicationPosition = other.gameObject.transform.position + new Vector3(0, 1, 0);
                // The force falls off linearly and reaches zero at 20 units: at distance 5 it is
                // 3900 × 15 / 20 = 2925.
                ImpactPointDirection *= 3900 * Mathf.Max(0, 20 - Distance) / 20f;

                // Physics engine control:
                piece.rigidbody.AddTorque(Vector3.forward*Random.Range(-2000f,2000f));
                
                piece.rigidbody.AddForceAtPosition(ImpactPointDirection, ImpactPointApplicationPosition);
            }

            gameObject.SendMessage("PlayObstacleSound");

            PlayGlassFx(other.transform);

            FollowCharacter.ShakeData shakeData = new FollowCharacter.ShakeData(0.3f, 0.3f, 0.01f);
            GameObject.FindGameObjectWithTag("MainCamera").SendMessage("StartShakeCamera",shakeData);

            gameObject.GetComponent<BoxCollider>().enabled = false;
        }
    }
	
	private void PlayGlassFx(Transform colliderPos)
	{
        GameObject fxPrefab = glassFx;
        if (null == fxPrefab) return;

        Transform fxGO = (Object.Instantiate(fxPrefab) as GameObject).transform;
		fxGO.position = colliderPos.position + new Vector3(0,1,0);
		fxGO.forward = colliderPos.forward;
		Object.Destroy(fxGO.gameObject, 5.0f);
    }		
}

/*
 * Returns its object to RecyclePool, either at once or after a delay. It detaches the object and
 * cancels pending Invokes first, which also drops a pending delayed recycle.
 */
using UnityEngine;

public class Recyclable : MonoBehaviour {

	public RecyclePool.PoolType pool;

	private int recycleCount = 0;

	public string recycleTag;


	void OnEnable() {

	}

	public void Recycle() {

	    transform.parent = null;

        CancelInvoke();

	    recycleCount++;

	    RecyclePool.getInstance().RecycleObject(pool, this.gameObject);
	}

	public void ResetAll() {
	}

    public void RecyleAfter(float seconds) {
        Invoke("Recycle", seconds);
    }
}

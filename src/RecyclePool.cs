using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps recycled objects inactive and gives them out again by the recycleTag of their Recyclable.
/// </summary>
public class RecyclePool : MonoBehaviour {

    public enum PoolType {
        All
    }

    private static RecyclePool instance;

    private Dictionary<PoolType, List<GameObject>> pools = new Dictionary<PoolType, List<GameObject>>();

    public static RecyclePool getInstance() {
        if (!instance) {
            instance = new GameObject("RecyclePool").AddComponent<RecyclePool>();
        }
        return instance;
    }

    /// <summary>
    /// Returns an inactive object of the perfab's kind, so that the caller places it before
    /// SetActive(true).
    /// </summary>
    public GameObject ReuseObject(PoolType type, GameObject perfab) {
        string recycleTag = perfab.GetComponent<Recyclable>().recycleTag;

        List<GameObject> pool = GetPool(type);

        foreach (GameObject obj in pool) {
            if (obj.GetComponent<Recyclable>().recycleTag == recycleTag) {
                pool.Remove(obj);
                return obj;
            }
        }

        return Instantiate(perfab) as GameObject;
    }

    public void RecycleObject(PoolType type, GameObject obj) {
        obj.SetActive(false);
        GetPool(type).Add(obj);
    }

    List<GameObject> GetPool(PoolType type) {
        if (!pools.ContainsKey(type)) {
            pools[type] = new List<GameObject>();
        }
        return pools[type];
    }
}

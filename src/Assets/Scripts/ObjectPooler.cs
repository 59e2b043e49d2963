using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Fixed prefab pool. Objects are created inactive and parented here, and they count as free
/// whenever inactive.
/// </summary>
public class ObjectPooler : MonoBehaviour {
	
	// It's the only object that can be pooled!
	public GameObject pooledObject;
	private List<GameObject> pool;
	
	public int pooledAmount = 20;
	
	// Non-infinite size
	public bool willGrow = true;
	// This is how much it will grow by
	public int growAmount = 20;
	
	private void Awake() {
		pool = new List<GameObject>();
		AddToPool(pooledAmount);
	}
	
	public GameObject GetPooledObject() {
		int i = 0;
		for(; i < pool.Count; ++i) {
			// Returns the first inactive object without activating it. Until the caller activates
			// it, the next call returns the same object.
			if(!pool[i].activeInHierarchy) {
				return pool[i];
			}
		}
		if(willGrow) {
			AddToPool(growAmount);
			// Why take the currently off the end of the pool, when you can take the one
			// we've just created? :)
			return pool[i];
		}
		// Cannot pool anymore and will not grow any more, eh?
		return null;
	}
	
	private void AddToPool(int amount) {
		int lowerBound = pool.Count;
		int upperBound = pool.Count + amount;
		
		for(int i = lowerBound; i < upperBound; i++) {
			pool.Add((GameObject) Instantiate(pooledObject));
			pool[i].transform.parent = transform;
			pool[i].SetActive(false);
		}
	}
	
	// Disable all active (too)
	public void DisableAll() {
		foreach(GameObject o in pool) {
			o.SetActive(false);
		}
	}
	
	// Used when child disables itself on enter- it stops iterating over objects to ensure no
	// skipped 'actives'
	public void SafeDisableAll() {
		StartCoroutine("DisableAtEndOfFrame");
	}
	
	private IEnumerator DisableAtEndOfFrame() {
		yield return new WaitForEndOfFrame();
		DisableAll();
	}
	
	public List<GameObject> GetActiveObjects() {
		// Returns a new list each call, so callers may modify it freely.
		List<GameObject> active = new List<GameObject>();
		for(int i = 0; i < pool.Count; ++i) {
			if(pool[i].activeInHierarchy) {
				active.Add(pool[i]);
			}
		}
		return active;
	}
}

/*
 * Instantiates a fixed number of inactive copies of one prefab up front; GetFromPool unparents and
 * activates a queued copy, and PutBack deactivates and requeues it; Dequeue throws once all copies
 * are out.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabPool {
	private Object prefab;
	private GameObject[] objects;

	private Queue<GameObject> freeObjects = new Queue<GameObject>();

	public PrefabPool(Object _prefab, int poolSize) {
		prefab = _prefab;
		objects = new GameObject[poolSize];

		for (int i = 0; i < poolSize; ++i) {
			objects[i] = (GameObject)Object.Instantiate(prefab);
			objects[i].SetActive(false);

			freeObjects.Enqueue(objects[i]);
		}
	}

	public GameObject GetFromPool() {
		GameObject obj = freeObjects.Dequeue();
		obj.transform.parent = null;
		obj.SetActive(true);

		return obj;
	}

	public void PutBack(GameObject obj) {
		obj.SetActive(false);
		freeObjects.Enqueue(obj);
	}
}

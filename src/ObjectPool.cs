/*
 * Reuses clones of one template. GetPooledObject reactivates the first inactive clone in its list,
 * or else instantiates a new one under the pool's own transform and adds it to the list.
 * ReturnAllObjectsToPool deactivates every listed clone and moves it back under the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool : MonoBehaviour
{
    public GameObject pooledObject;

    public List<GameObject> pooledObjects = new List<GameObject>();

    public GameObject GetPooledObject()
    {
        foreach (GameObject obj in pooledObjects)
        {
            if (!obj.activeSelf)
            {
                obj.SetActive(true);
                return obj;
            }
        }

        GameObject newObj = Instantiate(pooledObject, transform, false);
        newObj.SetActive(true);
        pooledObjects.Add(newObj);
        return newObj;
    }

    public void ReturnAllObjectsToPool()
    {
        foreach (GameObject obj in pooledObjects)
        {
            obj.SetActive(false);
            obj.transform.SetParent(transform, false);
        }
    }
}

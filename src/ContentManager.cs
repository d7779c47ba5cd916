/*
 * Grows a scroll list with copies of a prefab when it is scrolled near its bottom.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContentManager : MonoBehaviour
{
    public ScrollRect scrollView;
    public GameObject postPrefab;
    public Transform parent;

    public int loadMoreContentAmount = 10;
    public float loadMoreContentWhenLeft = 1f;

    public bool autoloadMoreContent = true;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // The threshold shrinks as the list grows: with loadMoreContentWhenLeft 1 and 20 children,
        // loading triggers below 0.05. A coroutine starts on each frame while the position is
        // below it; the first to finish adds loadMoreContentAmount posts, and StopAllCoroutines
        // cancels the rest.
        if (autoloadMoreContent && scrollView.verticalNormalizedPosition < loadMoreContentWhenLeft/parent.childCount)
        {
            StartCoroutine(LoadMoreContentRoutine());
        }
    }

    IEnumerator LoadMoreContentRoutine()
    {
        yield return new WaitForSeconds(3);
        LoadMoreContent();
        StopAllCoroutines();
    }

    void LoadMoreContent()
    {
        for (int i = 0; i < loadMoreContentAmount; i++)
        {
            Instantiate(postPrefab, parent);
        }
    }
}

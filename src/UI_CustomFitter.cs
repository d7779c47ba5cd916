/*
 * Resizes this RectTransform to fit a set of children a few frames after it is enabled, giving
 * their own layout time to settle first. Per axis flag, AdjustSize either spans the outermost
 * child edges or sums the child sizes. It can then clamp the result to the size the rect had at
 * the start, adds padding and marks the layout for rebuild. When no children are assigned, the
 * first run captures the current direct children and keeps that array.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_CustomFitter : MonoBehaviour
{
    public bool width;
    public bool height;
    public Vector2 padding;
    [Tooltip("If FALSE, it'll build a rect based the highest/rightmost and lowest/leftmost childs, if TRUE, it'll add up the size of all defined children, ignoring spaces between them")]
    public bool useTotalSize;
    public bool useStartSizeAsMinimum = true;
    public int framesToWait;
    /// <summary>
    /// Empty means use every direct child. The array is filled once and reused on later enables, so
    /// children added later are not measured.
    /// </summary>
    public RectTransform[] childsToCalculate;

    private RectTransform myTransform;

    private void OnEnable()
    {
        StartCoroutine(AdjustSize());
    }

    private IEnumerator AdjustSize()
    {
        myTransform = GetComponent<RectTransform>();

        // Waits one frame plus framesToWait more, e.g. framesToWait = 2 measures on the third
        // frame after OnEnable.
        yield return null;

        for(int i = 0; i < framesToWait; i++)
        {
            yield return null;
        }

        if (childsToCalculate.Length == 0)
        {
            childsToCalculate = new RectTransform[myTransform.childCount];
            for(int i = 0; i < myTransform.childCount; i++)
            {
                childsToCalculate[i] = myTransform.GetChild(i).GetComponent<RectTransform>();
            }
        }
        if(childsToCalculate.Length == 0)
        {
            yield break;
        }

        // Captured before resizing; on a later enable this is the size from the previous fit.
        Vector2 initSize = new Vector2(myTransform.rect.size.x, myTransform.rect.size.y);
        float totalWidth = 0;
        float totalHeight = 0;
        RectTransform currentChild = childsToCalculate[0];
        Vector2 upRight = new Vector2(currentChild.localPosition.x + currentChild.rect.xMax, currentChild.localPosition.y + currentChild.rect.yMax);
        Vector2 downLeft = new Vector2(currentChild.localPosition.x - currentChild.rect.xMin, currentChild.localPosition.y - currentChild.rect.yMin);
        // In span mode the first child is compared with itself, so the bounds start from its
        // edges.
        for (int i = 0; i < childsToCalculate.Length; i++)
        {
            currentChild = childsToCalculate[i];
            if(width)
            {
                if(!useTotalSize)
                {
                    if (currentChild.localPosition.x + currentChild.rect.xMax > upRight.x)
                    {
                        upRight.x = currentChild.localPosition.x + childsToCalculate[i].rect.xMax;
                    }
                    if (currentChild.localPosition.x + currentChild.rect.xMin < downLeft.x)
                    {
                        downLeft.x = currentChild.localPosition.x + childsToCalculate[i].rect.xMin;
                    }
                }
                else
                {
                    // Summing ignores positions and gaps: children 100 and 50 wide give 150
                    // however far apart they are.
                    totalWidth += currentChild.rect.width;
                }
            }
            if(height)
            {
                if(!useTotalSize)
                {
                    if (currentChild.localPosition.y + currentChild.rect.yMax > upRight.y)
                    {
                        upRight.y = currentChild.localPosition.y + childsToCalculate[i].rect.yMax;
                    }
                    if (currentChild.localPosition.y + currentChild.rect.yMin < downLeft.y)
                    {
                        downLeft.y = currentChild.localPosition.y + childsToCalculate[i].rect.yMin;
                    }
                }
                else
                {
                    totalHeight += currentChild.rect.height;
                }
            }
        }

        if(!useTotalSize)
        {
            if (width)
            {
                // Span example: one child whose right edge is at 120 and another whose left edge
                // is at -80 give a width of 200.
                totalWidth = Mathf.Abs(upRight.x - downLeft.x);
            }
            else
            {
                // In span mode an axis that is not fitted keeps its starting size; in total mode
                // it stays 0 and only useStartSizeAsMinimum can raise it.
                totalWidth = initSize.x;
            }
            if (height)
            {
                totalHeight = Mathf.Abs(upRight.y - downLeft.y);
            }
            else
            {
                totalHeight = initSize.y;
            }
        }
        if(useStartSizeAsMinimum)
        {
            if(totalWidth < initSize.x)
            {
                totalWidth = initSize.x;
            }
            if(totalHeight < initSize.y)
            {
                totalHeight = initSize.y;
            }
        }

        // Padding is added after the minimum clamp, so a clamped 300 with padding.x of 20 ends at
        // 320.
        myTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, totalWidth + padding.x);
        myTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight + padding.y);

        myTransform.ForceUpdateRectTransforms();
        LayoutRebuilder.MarkLayoutForRebuild(myTransform);
    }
}

/*
 * Makes a drag scroll only the sub-panel that the horizontal UICenterOnChild has centered, and
 * stops horizontal paging during a mostly vertical drag. OnCenter enables just the matching entry
 * of drags. OnDrag checks the direction of the first delta, and OnDragEnd restores the horizontal
 * controls.
 */
using UnityEngine;

/// <summary>
/// Trick to prevent the scroll view with the sub stats from being assigned to one of the main stats
/// </summary>

public class StatsDragManager : MonoBehaviour
{
    public UIDragScrollView mainDrag;
    public UICenterOnChild center;
    public UIDragScrollView[] drags;

    private GameObject[] objects;

    private bool setDrag;

    void Awake()
    {
        objects = new GameObject[drags.Length];

        Transform parent = center.transform;

        // objects[i] pairs child i of the centered container with drags[i], so the child order
        // must match the drags array.
        for (int i = 0; i < parent.childCount; i++)
        {
            objects[i] = parent.GetChild(i).gameObject;
        }

        center.onCenter += OnCenter;
    }

    void OnCenter(GameObject centered)
    {
        for (int i = 0; i < objects.Length; i++)
        {
            drags[i].enabled = centered == objects[i];
        }
    }

    void OnDragStart()
    {
        setDrag = false;
    }

    void OnDrag(Vector2 delta)
    {
        if (!setDrag)
        {
            setDrag = true;
            // Only the first delta of each drag decides: a mostly vertical start such as (2, 9)
            // turns off horizontal dragging and centering until OnDragEnd.
            if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
            {
                mainDrag.enabled = false;
                center.enabled = false;
            }
        }
    }

    void OnDragEnd()
    {
        mainDrag.enabled = true;
        center.enabled = true;
    }
}

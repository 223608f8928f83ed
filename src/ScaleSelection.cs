/*
 * Highlights the centered child of a carousel. When UICenterOnChild reports a newly centered
 * child, that child draws on top and animates to full alpha and selectedScale, while every other
 * child fades to half alpha and unit scale. Awake caches the children in hierarchy order, so child
 * names must be "0", "1" and so on in that order. An optional label shows the matching
 * Options.DeckStyles name in upper case.
 */
using UnityEngine;
using System.Collections;
using System;

public class ScaleSelection : MonoBehaviour {

    public UICenterOnChild centerOnChild;
    public float selectedScale = 1.5f;
    public UILabel selectedName;
    private GameObject[] objects;

    private void Awake()
    {
        centerOnChild.onCenter += OnCenter;
        objects = new GameObject[transform.childCount];
        for (int i = 0; i < objects.Length; i++)
            objects[i] = transform.GetChild(i).gameObject;
    }

    private void OnCenter(GameObject obj)
    {
        int val = -1;
        int.TryParse(obj.name, out val);
        if(val != -1)
        {
            if (selectedName != null)
                selectedName.text = ((Options.DeckStyles)Enum.ToObject(typeof(Options.DeckStyles), val)).ToString().ToUpperInvariant();
            for (int i = 0; i < objects.Length; i++)
            {
                if (i == val)
                {
                    // Depth 3 against 2 makes the selected child's first sprite draw over its
                    // neighbors.
                    objects[i].transform.GetChild(0).GetComponent<UISprite>().depth = 3;
                    if (UIManager.Instance != null)
                        UIManager.Instance.StartCoroutine(Change(objects[i], 1f, new Vector3(selectedScale, selectedScale, selectedScale)));
                }
                else
                {
                    objects[i].transform.GetChild(0).GetComponent<UISprite>().depth = 2;
                    if (UIManager.Instance != null)
                        UIManager.Instance.StartCoroutine(Change(objects[i], 0.5f, Vector3.one));

                }
            }
        }
    }

    private IEnumerator Change(GameObject obj, float alpha, Vector3 scale)
    {
        UIWidget w = obj.GetComponent<UIWidget>();
        Transform t;
        // Skips the animation when the widget already sits at the target alpha, so centering the
        // same child again does not restart its fade.
        if (!Mathf.Approximately(w.alpha, alpha))
        {
            float i = 0.0f;
            t = obj.transform;
            float startAlpha = w.alpha;
            Vector3 startScale = t.localScale;
            UISprite shadowLeft = null, shadowRight = null;
            // Shadows are animated only when no name label is assigned; child "0" and the last
            // child get their outer-side shadow hidden at once instead.
            if(selectedName == null)
            {
                Transform child = obj.transform.GetChild(0);
                if (!obj.name.Equals("0") && !obj.name.Equals((objects.Length - 1).ToString()))
                {
                    shadowLeft = child.Find("Shadow Left").GetComponent<UISprite>();
                    shadowRight = child.Find("Shadow Right").GetComponent<UISprite>();
                }
                else
                {
                    if (obj.name.Equals("0"))
                    {
                        child.Find("Shadow Left").GetComponent<UISprite>().alpha = 0f;
                        shadowRight = child.Find("Shadow Right").GetComponent<UISprite>();
                    }
                    else
                    {
                        child.Find("Shadow Right").GetComponent<UISprite>().alpha = 0f;
                        shadowLeft = child.Find("Shadow Left").GetComponent<UISprite>();
                    }
                }
            }
            while (i < 1)
            {
                // Progress grows by three times the frame time, so the fade lasts about a third of
                // a second: at 60 fps each frame adds about 0.05, which gives roughly 20 frames.
                i += Time.deltaTime * 3;
                // Stops if the object is destroyed mid-animation, because Unity's null check
                // reports a destroyed transform as null.
                if (t == null)
                    break;
                t.localScale = Vector3.Lerp(startScale, scale, i);
                w.alpha = Mathf.Lerp(startAlpha, alpha, i);
                if (shadowLeft != null)
                    shadowLeft.alpha = Mathf.Lerp(alpha == 1f ? 0 : 1, alpha == 1f ? 1 : 0, i);
                if (shadowRight != null)
                    shadowRight.alpha = Mathf.Lerp(alpha == 1f ? 0 : 1, alpha == 1f ? 1 : 0, i);
                yield return 0;
            }
            // The final snap leaves exact target values however the last frame's progress landed.
            if (t != null)
            {
                t.localScale = scale;
                w.alpha = alpha;
                if (shadowLeft != null)
                    shadowLeft.alpha = alpha == 1f ? 1 : 0;
                if (shadowRight != null)
                    shadowRight.alpha = alpha == 1f ? 1 : 0;
            }
        }
    }
}

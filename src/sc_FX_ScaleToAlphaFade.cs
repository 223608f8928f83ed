/*
 * Fades a UILabel, or a UISprite when no label is set, from its starting color toward fully
 * transparent as the object's x scale drops from 1 to 0.
 */
using UnityEngine;

public class sc_FX_ScaleToAlphaFade : MonoBehaviour 
{
    [HideInInspector] public Color initialColor;
    public UILabel label;
    public UISprite sprite;

	// Use this for initialization
	void Start () 
    {
	    if(label != null)
        {
            initialColor = label.color;
        }

        else if (sprite != null)
        {
            initialColor = sprite.color;
        }
	}
	
	// Update is called once per frame
	void Update () 
    {

        if (label != null)
        {
            // Color.Lerp clamps t to 0–1, so at scale 0.25 the color is 75% of the way to clear,
            // and scales above 1 keep the initial color.
            label.color = Color.Lerp(initialColor, Color.clear, 1f - transform.localScale.x);
        }

        else if (sprite != null)
        {
            sprite.color = Color.Lerp(initialColor, Color.clear, 1f - transform.localScale.x);
        }
    }
}

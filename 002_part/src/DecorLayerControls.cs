/*
 * Sorts the sprite by height at start, so lower sprites draw in front.
 */
using UnityEngine;

public class DecorLayerControls : MonoBehaviour
{
    void Start()
    {
        SpriteRenderer sprite = GetComponent<SpriteRenderer>();
        sprite.sortingOrder = (int)Mathf.Round(-this.transform.position.y * 100);
    }
}

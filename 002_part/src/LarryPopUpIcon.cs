/*
 * A component with no fields or behaviour; its constructor is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class LarryPopUpIcon : MonoBehaviour
{
    public LarryPopUpIcon()
    {
    }
}

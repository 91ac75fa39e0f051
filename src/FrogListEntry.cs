/*
 * Holds a frog list row's thumbnail image and its canvas group.
 */
using UnityEngine;
using UnityEngine.UI;

public class FrogListEntry : MonoBehaviour
{
    public Image thumbnail;
    public CanvasGroup canvasGroup;
}

/*
 * Keeps root hidden until the linked FigureBeingNailed raises onComplete, then shows it.
 * Subscribing in Awake puts the handler in place before that figure's first Update.
 */
using UnityEngine;

public class NailedFigure : MonoBehaviour
{
    [SerializeField] GameObject root;
    [SerializeField] FigureBeingNailed figureBeingNailed;
    private void Awake()
    {
        root.SetActive(false);
        figureBeingNailed.onComplete += () =>
        {
            root.SetActive(true);
        };
    }
}

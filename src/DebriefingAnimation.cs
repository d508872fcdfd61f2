/*
 * Slides the debriefing panels into place when the scene starts. Each tween uses From(), so the
 * element starts at an offset and eases back to where it was placed. The delays stagger the
 * sequence from the title through to the instructions.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DebriefingAnimation : MonoBehaviour
{
    public LayoutGroup layout;
    public RectTransform title;
    public RectTransform subTitle;
    public RectTransform progress;
    public RectTransform details;
    public RectTransform instructions;
    
    const bool showDetails = true;

    void Awake()
    {
        // Turned off before Start so the group does not lay its children out again while they are
        // tweened. Nothing here turns it back on.
        layout.enabled = false;
    }

    void Start ()
    {
        // For example, the title starts 1920 units to the left of its position and slides back
        // over 0.5 s.
        Vector2 position = title.anchoredPosition - Vector2.right * 1920f;
        title.DOAnchorPos(position, 0.5f).From().SetEase(Ease.OutExpo);

        position = subTitle.anchoredPosition + Vector2.right * 1920f;
        subTitle.DOAnchorPos(position, 0.5f).From().SetEase(Ease.OutExpo).SetDelay(0.5f);

        position = progress.anchoredPosition - Vector2.up * 1080f;
        progress.DOAnchorPos(position, 0.5f).From().SetEase(Ease.OutExpo).SetDelay(0.75f);

        position = details.anchoredPosition - Vector2.up * 1080f;
        details.DOAnchorPos(position, 0.5f).From().SetEase(Ease.OutExpo).SetDelay(1f);

        instructions.DOScale(Vector3.zero, 0.5f).From().SetEase(Ease.OutExpo).SetDelay(1.5f);
    }
}

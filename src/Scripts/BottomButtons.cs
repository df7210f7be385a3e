using UnityEngine;
using DG.Tweening;

// The bottom bar of the normal mode GUI: slides away while a panel or dialog uses the bottom of the screen
public class BottomButtons : MonoBehaviour
{
    public float hideOffset = 300f;
    public float duration = 0.2f;

    private Vector3 _shownPosition;

    void Awake()
    {
        _shownPosition = transform.localPosition;
    }

    public void Hide()
    {
        transform.DOKill();
        transform.DOLocalMove(_shownPosition - new Vector3(0, hideOffset, 0), duration).SetEase(Ease.InQuad);
    }

    public void Show()
    {
        transform.DOKill();
        transform.DOLocalMove(_shownPosition, duration).SetEase(Ease.OutQuad);
    }
}

using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

// A short hint over the GUI ("AnimNewTextMessage" prefab): floats up and goes away
public class AnimTextMessage : MonoBehaviour
{
    public const float LIFE_TIME = 1.5f;
    public const float FLIGHT_HEIGHT = 100f;

    public string text;

    void Start()
    {
        GetComponentInChildren<Text>().text = text;
        transform.DOLocalMove(transform.localPosition + new Vector3(0, FLIGHT_HEIGHT, 0), LIFE_TIME).SetEase(Ease.OutQuad).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}

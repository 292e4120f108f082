/*
 * Keeps the mask's Box child hidden until the mask has been enabled for more than one second, so
 * loads shorter than that never show the box.
 */
using UnityEngine;

public class LoadingMask : MonoBehaviour
{
    GameObject box;
    float enableTime;

    void Awake()
    {
        box = transform.Find("Box").gameObject;
        box.SetActive(false);
        enableTime = Time.time;
    }

    void OnEnable()
    {
        enableTime = Time.time;
        box.SetActive(false);
    }

    void Update()
    {
        if (Time.time - enableTime > 1.0f)
        {
            if (!box.activeSelf) box.SetActive(true);
        }
    }
}

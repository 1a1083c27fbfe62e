/*
 * Cycles a TextMeshPro label through "Loading" followed by three, one and then two dots, changing
 * every switchDelayInSeconds of real time so it keeps animating while Time.timeScale is zero.
 * Start launches the coroutine, which loops until the object's coroutines stop.
 */
using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;

public class LoadingAnimator : MonoBehaviour
{
    [SerializeField]
    private float switchDelayInSeconds = 1.0f;

    [SerializeField]
    private TMP_Text _loadingText;

    private void Awake()
    {
    }

    private void Start()
    {
        StartCoroutine(AnimateTextCoroutine());
    }

    private IEnumerator AnimateTextCoroutine()
    {
        // The first three-dot frame is held once before the loop, so at start three dots stay up
        // for two delays in a row.
        SetTextNumDots(3);
        yield return new WaitForSecondsRealtime(switchDelayInSeconds);
        while (true)
        {
            SetTextNumDots(3);
            yield return new WaitForSecondsRealtime(switchDelayInSeconds);
            SetTextNumDots(1);
            yield return new WaitForSecondsRealtime(switchDelayInSeconds);
            SetTextNumDots(2);
            yield return new WaitForSecondsRealtime(switchDelayInSeconds);
        }
    }

    void SetTextNumDots(int numDots) {
        _loadingText.text = LoadingText(numDots);
    }

    /// <summary>
    /// Builds "Loading" plus numDots periods, e.g. 2 gives "Loading.."; zero or a negative count
    /// gives no dots.
    /// </summary>
    string LoadingText(int numDots) {
        var sb = new StringBuilder();
        sb.Append("Loading");
        for (var i=0; i<numDots; i++) {
            sb.Append(".");
        }
        return sb.ToString();
    }
}

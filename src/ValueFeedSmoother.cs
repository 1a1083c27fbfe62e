using UnityEngine;

/// <summary>
/// Both Unity messages are empty, so the component does nothing per frame.
/// </summary>
public class ValueFeedSmoother : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

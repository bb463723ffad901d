/*
 * Keeps the attached GameObject across scene loads, but only in play mode.
 */
using UnityEngine;


public class AGDontDestroyOnLoad : MonoBehaviour
{
    public virtual void Awake()
    {
        if (Application.isPlaying)
            DontDestroyOnLoad(this.gameObject);
    }
}

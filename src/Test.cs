/*
 * Coroutine that logs "TEST" after a delay.
 */
using System.Collections;
using System.Collections.Generic; 
using UnityEngine;

public class Test : MonoBehaviour
{
    /// <summary>
    /// Runs only when passed to StartCoroutine; waitTime is in seconds.
    /// </summary>
    public IEnumerator TestDebug(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        Debug.Log("TEST");
    }
}

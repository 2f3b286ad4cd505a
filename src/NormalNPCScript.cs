/*
 * Plays a random animation on an NPC at random intervals: every 2 to 9 seconds, it fires one of
 * the Animator triggers named state_0 up to state_(_statesCount-1).
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NormalNPCScript : MonoBehaviour
{
    Animator _animator;
    /// <summary>
    /// Number of state_N triggers to choose from; 0 or less means the NPC never gets a trigger.
    /// </summary>
    public int _statesCount;

    void Start()
    {
        _animator = GetComponent<Animator>();
        StartCoroutine(NpcBehaviour());
    }

    IEnumerator NpcBehaviour()
    {
        while (true)
        {
            // The int overload of Random.Range excludes the max, so the wait is a whole number
            // from 2 to 9 seconds.
            yield return new WaitForSeconds(Random.Range(2, 10));
            if (_statesCount > 0)
            {
                _animator.SetTrigger("state_" + Random.Range(0, _statesCount));
            }
            yield return null;
        }
    }
}

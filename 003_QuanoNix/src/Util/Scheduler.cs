/*
 * Lets plain classes start coroutines and delayed actions on the scene's Scheduler; they stop if
 * that component is destroyed or its object is deactivated.
 */
using System;
using System.Collections;
using UnityEngine;

namespace QuanoNix.Util
{
    /// <summary>
    /// Scene component that runs coroutines and delayed actions for plain classes.
    /// </summary>
    public class Scheduler : SingletonBehaviour<Scheduler>
    {
        public Coroutine PostCoroutine(IEnumerator coroutine)
        {
            return StartCoroutine(coroutine);
        }

        public Coroutine PostActionDelay(Action action, float seconds)
        {
            return StartCoroutine(RunDelayed(action, seconds));
        }

        private IEnumerator RunDelayed(Action action, float seconds)
        {
            // WaitForSeconds counts scaled time, so while Time.timeScale is 0 the action waits.
            yield return new WaitForSeconds(seconds);
            action();
        }
    }
}

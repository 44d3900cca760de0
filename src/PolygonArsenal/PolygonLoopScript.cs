using UnityEngine;
using System.Collections;

namespace PolygonArsenal
{
    public class PolygonLoopScript : MonoBehaviour
    {

        //Select the effect that gonna be played
        public GameObject chosenEffect;
        //Effect time limit before destroying it
        public float loopTimeLimit = 2f;

        // Use this for initialization
        void Start()
        {
            PlayEffect();
        }

        public void PlayEffect()
        {
            // The coroutine is started by name, so the string must match the EffectLoop method.
            StartCoroutine("EffectLoop");
        }

        IEnumerator EffectLoop()
        {
            //Instantiate the effect prefab
            var effectPlayer = Instantiate(chosenEffect);
            effectPlayer.transform.position = transform.position;
            //Wait for a few seconds
            yield return new WaitForSeconds(loopTimeLimit);
            //Destroy the instantiated effect
            Destroy(effectPlayer);
            //Call the effect function again
            PlayEffect();
        }
    }
}

/*
 * Drives a hold-and-release smoke action on the DAB button and keeps two Animators in step.
 * Holding starts the smoking animation and measures the hold. Releasing chooses a cancel, a first
 * smoke or a second smoke by that time, and the two smokes lock the button for a fixed time
 * through a coroutine. A separate 0.3 s latch, cleared each frame in DelayBetweenDAB_Press, pauses
 * the hold timer just after the press.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DynamicActionsController : MonoBehaviour
{
    public Animator shadeAC;
    public Animator smokeAC;

    [SerializeField]
    float smokeTimer;
    [SerializeField]
    bool isSmoking;
    [SerializeField]
    bool blockSmokeDAB;
    [SerializeField]
    float blockTimer;
    [SerializeField]
    bool isBlocking;

    void Update()
    {
        SmokeAction();
        DelayBetweenDAB_Press();
    }
    
    void SmokeAction()
    {
        if (Input.GetButton("DAB") && !blockSmokeDAB && !isBlocking)
        {
            // The timer grows only while isBlocking is false, so the 0.3 s latch after the press
            // isn't counted. Holding for 2 s gives about 1.7 s, which is a first smoke.
            smokeTimer += Time.deltaTime;
            if (!isSmoking)
            {
                Debug.Log("Bloqueou");
                isBlocking = true;
                isSmoking = true; 

                shadeAC.SetTrigger("isSmoking");
                smokeAC.SetTrigger("isSmoking");
            }
        }
        // Release is handled even during the latch, because isBlocking isn't tested here.
        if (Input.GetButtonUp("DAB") && !blockSmokeDAB && isSmoking)
        {
            //Cancel Smoking
            if (smokeTimer < 1.5f)
            {
                isSmoking = false;

                shadeAC.SetTrigger("isNotSmoking");
                smokeAC.SetTrigger("isNotSmoking");
            }
            // 1st Smoke
            else if (smokeTimer >= 1.5f && smokeTimer < 5f)
            {
                // isSmoking stays true until the coroutine ends, so a new hold can't restart the
                // animation in the meantime.
                this.StartCoroutine(BlockSmokeDAB_WaitTime(3.1f));

                shadeAC.SetTrigger("isSmoke1");
            }
            // 2nd Smoke
            else if (smokeTimer >= 5f)
            {
                this.StartCoroutine(BlockSmokeDAB_WaitTime(4.9f));

                shadeAC.SetTrigger("isSmoke2");
            }

            smokeTimer = 0;
        }
    }

    /// <summary>
    /// blockSmokeDAB shuts out both the hold branch and the release branch for waitTime seconds.
    /// Afterwards the smoke Animator returns to not smoking, and a new hold may begin.
    /// </summary>
    IEnumerator BlockSmokeDAB_WaitTime(float waitTime)
    {
        blockSmokeDAB = true;
        Debug.Log("Block DAB");
        yield return new WaitForSeconds(waitTime);

        smokeAC.SetTrigger("isNotSmoking");

        blockSmokeDAB = false;
        isSmoking = false;
        Debug.Log("Desblock DAB");
    }

    void DelayBetweenDAB_Press()
    {
        if (isBlocking)
        {
            blockTimer += Time.deltaTime;
            if (blockTimer >= 0.3f)
            {
                Debug.Log("Liberou");
                isBlocking = false;
                blockTimer = 0;
            }
        }
    }
}

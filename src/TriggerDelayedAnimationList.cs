/*
 * Plays a list of Animation components one after another when the main blob enters the trigger,
 * waiting AnimationDelay seconds between them. OnTriggerEnter starts at index 0 only when no run
 * is in progress. FixedUpdate then watches the current animation: once it stops, a wall-clock
 * timer is armed, and when the timer passes the index advances and the next animation plays. After
 * the last index the run resets, so the trigger can start it again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TriggerDelayedAnimationList : MonoBehaviour
{
    private bool m_isPlaying = false;
    /// <summary>
    /// MinValue marks that no delay is pending for the current animation.
    /// </summary>
    private DateTime m_timer = DateTime.MinValue;

    public List<Animation> Animations;
    public float AnimationDelay = 0f;
    private int m_animationIndex = 0;

    
    void FixedUpdate()
    {
        if(m_isPlaying)
        {
            if(m_animationIndex < Animations.Count)
            {
                if(IsAnimationDone())
                {
                    if(m_animationIndex+1 <= Animations.Count && m_timer == DateTime.MinValue )
                    {
                       
                        // Stops the finished animation and arms the delay; the next step happens
                        // on a later FixedUpdate once DateTime.Now passes the timer.
                        Animations[m_animationIndex].Stop();
                        m_timer = DateTime.Now + TimeSpan.FromSeconds(AnimationDelay);
                    }
                    else if(m_timer < DateTime.Now)
                    {
                       
                        // Advancing past the last index ends the run through the reset branch on
                        // the next step; with 3 animations, index 3 fails the Count check.
                        m_animationIndex++;
                        PlayAnimationIndex();
                        m_timer = DateTime.MinValue;
                    }
                }
            }
            else
            {
                m_animationIndex = 0;
                m_timer = DateTime.MinValue;
                m_isPlaying = false;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.name == "MainBlob")
        {
            if (!m_isPlaying)
            {
                Debug.Log("Not already playing");
                m_isPlaying = true;
                m_animationIndex = 0;
                PlayAnimationIndex();
            }
            else
            {
                Debug.Log("Already playing");
            }
        }
    }

    void PlayAnimationIndex()
    {

        if (m_animationIndex < Animations.Count)
        {
            // An animation that is already playing is left alone, and the run waits for it through
            // IsAnimationDone.
            if (Animations[m_animationIndex]  &&
                !Animations[m_animationIndex].isPlaying )
        {
            Debug.Log(string.Format("Playing animation: {0} of {1}", m_animationIndex, Animations.Count));
            
            if (Animations[m_animationIndex].clip)
            {
                
                // With playAutomatically off, PlayQueued starts the clip once the other animations
                // on that component have finished.
                Animations[m_animationIndex].animation.playAutomatically = false;
                Animations[m_animationIndex].PlayQueued(Animations[m_animationIndex].clip.name);
            }
            else
            {
                Debug.Log(string.Format("Clip is missing animation: {0} of {1}", m_animationIndex, Animations.Count));
            }
            }
        }

    }

    /// <summary>
    /// Done means the current entry exists and is not playing; an out-of-range index or a null
    /// entry reads as not done.
    /// </summary>
    bool IsAnimationDone()
    {
            
            if (m_animationIndex < Animations.Count)
            {
                if (Animations[m_animationIndex]  &&
                    !Animations[m_animationIndex].isPlaying )
                {
                    return true;
                }
            }

        return false;
    }

}

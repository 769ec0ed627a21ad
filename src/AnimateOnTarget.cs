/*
 * Plays a list of animations and lights up trail meshes when an object enters the trigger, and on
 * a checkpoint respawn undoes this if the linked checkpoint has not been reached yet. Objects
 * whose name contains CHECKPOINT act as checkpoints themselves: every mesh under their parent
 * starts with the off material and switches to the on material, and the reached flag is set, when
 * MainBlob enters. Other instances read that flag through IsCheckPointReached to choose between
 * reverting and replaying. All materials come from MetaRef.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimateOnTarget : MonoBehaviour {

    [SerializeField]
    public List<Animation> Animations = new List<Animation>();
    public MultiSwitchMetaRef MetaRef;
    public List<GameObject> TargetTrails;
    public bool RevertOnReset = false;
    public GameObject CheckPoint;

    /// <summary>
    /// Only ever set to true, when MainBlob enters a checkpoint-named trigger; nothing in this
    /// class resets it.
    /// </summary>
    private bool m_CheckPointReached =  false;
	// Use this for initialization
	void Start () {
        LevelEvent.addEventListener(new LevelEvent.LevelEventHandler(HandleLevelEvent));
        if (name.ToUpper().Contains("CHECKPOINT") && MetaRef != null)
        {
        	MeshRenderer[] renders = transform.parent.GetComponentsInChildren<MeshRenderer>();
        	foreach(MeshRenderer render in renders)
        	{
        		render.materials = new Material[] {MetaRef.m_checkpoint_off};
        	}
        }
		
	}
    void OnDestroy()
    {
        // A new delegate over the same instance and method compares equal, so this removes the
        // handler added in Start.
        LevelEvent.removeEventListener(new LevelEvent.LevelEventHandler(HandleLevelEvent));
    }
    void HandleLevelEvent(string LevelName, int LevelNumber, LevelEvent.LevelState State)
    {
        // Only respawn events matter, and only for instances with RevertOnReset set.
        if (State == LevelEvent.LevelState.CHECKPOINT_RESPAWN && RevertOnReset == true)
        {
            // Without a linked checkpoint that carries an AnimateOnTarget there is nothing to
            // compare against, so nothing is reverted or replayed.
            if (null == CheckPoint || null == CheckPoint.GetComponentInChildren<AnimateOnTarget>())
            {
                return;
            }
            AnimateOnTarget checkPoint = CheckPoint.GetComponentInChildren<AnimateOnTarget>();
        	if(checkPoint.IsCheckPointReached() == false)
        	{
	            // Objects whose root name contains CHECKPOINT are never reverted.
	            if (null != this && !transform.root.name.ToUpper().Contains("CHECKPOINT"))
	            {
	
	                foreach (Animation anim in Animations)
	                {
	                    
	                    // Clips whose name contains BUTTON stay in their played state.
	                    if (anim.clip.name.ToUpper().Contains("BUTTON") == false)
	                    {
	                        anim.Rewind();
	                        anim.Stop();
	                        anim[anim.clip.name].time = anim[anim.clip.name].length;
	                        // Speed -1 from the clip's end plays it in reverse, undoing its forward
	                        // play.
	                        anim[anim.clip.name].speed = -1.0f;
	                        anim.Play(anim.clip.name);
	                    }
	                }
	                foreach (GameObject trail in TargetTrails)
	                {
	                    MeshRenderer[] rendererChildren = trail.GetComponentsInChildren<MeshRenderer>();
	                    foreach (MeshRenderer childRenderer in rendererChildren)
	                    {
	                        Material mat = MetaRef.m_switchTrimLighting;
	                        // Meshes whose parent name contains ANGLE get the angled variant of
	                        // the unlit trim material.
	                        if (childRenderer.gameObject.transform.parent.name.ToUpper().Contains("ANGLE"))
	                        {
	                            mat = MetaRef.m_switchTrimLightingAngle;
	                        }
	                        Material[] material = new Material[] { mat };
	                        childRenderer.renderer.materials = material;
	                    }
	                }
	            }
			}
			else
			{
				// The checkpoint was passed, so the animations are played forward again at normal
				// speed.
				foreach(Animation anim in Animations)
				{
					anim[anim.clip.name].speed = 1.0f;
					anim.Play();
				}
			}
        }
    }

	void OnTriggerEnter(Collider other) {
		
		if(other.gameObject.name.Equals("MainBlob"))
		{
			// Animations restart from time 0 while this object's own flag is false; for
			// non-checkpoint objects it stays false, so they replay on every MainBlob entry.
			if( m_CheckPointReached == false)
			{
				foreach (Animation anim in Animations)
				{
					anim.Rewind();
					anim.Stop();
					anim[anim.clip.name].time  = 0.0f;
					anim[anim.clip.name].speed = 1.0f;
					anim.Play(anim.clip.name);
				}
			}
			if(name.ToUpper().Contains("CHECKPOINT"))
			{
				m_CheckPointReached = true;
				if(MetaRef != null)
				{
		        	MeshRenderer[] renders = transform.parent.GetComponentsInChildren<MeshRenderer>();
		        	foreach(MeshRenderer render in renders)
		        	{
		        		render.materials = new Material[] {MetaRef.m_checkpoint_on};
		        	}
		        }
		    }
		}
		// Trails switch to their lit materials on any trigger entry, outside the MainBlob check;
		// ANGLE parents get the angled lit material.
		foreach (GameObject trail in TargetTrails)
		{
			MeshRenderer[] rendererChildren = trail.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer childRenderer in rendererChildren)
			{
				Material mat = MetaRef.m_switchTrimLightingOn;
				if(childRenderer.gameObject.transform.parent.name.ToUpper().Contains("ANGLE"))
				{
					mat = MetaRef.m_switchTrimLightingAngleOn;
				}
				Material[] material = new Material[] {mat};
				childRenderer.renderer.materials = material; 
			}
		}
	}
	/// <summary>
	/// Read by respawn handlers and by Collectable to tell whether this checkpoint has been passed.
	/// </summary>
	public bool IsCheckPointReached() { return m_CheckPointReached; }
}

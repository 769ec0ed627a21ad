/*
 * Sets award flags on GameLogic when MainBlob or a direct child of it enters, depending on the
 * loaded scene index. In one scene it also records which path trigger was entered first.
 */
using UnityEngine;

public class AwardTriggerCustom : MonoBehaviour
{
	[HideInInspector]
	public static AwardTriggerCustom.Award22States ChoosenPath = AwardTriggerCustom.Award22States.NONE;
	public enum Award22States
	{
		NONE,
		UP,
		DOWN,
		MIDDLE
	}
	
	public Award22States aState = Award22States.NONE;
	
	/// <summary>
	/// Static copy of aState; with several instances, the last one to run Start wins.
	/// </summary>
	public static Award22States awardState = Award22States.NONE;
	
	void Start()
	{
		awardState = aState;
		ChoosenPath = Award22States.NONE;
	}
	
	void OnTriggerEnter(Collider other)
	{
		if (other.name == "MainBlob" || (other.transform.parent != null && other.transform.parent.name == "MainBlob"))
		{
			if (Application.loadedLevel == 5)
			{
				GameLogic.Singleton.Award18 = true;
			}

			if (Application.loadedLevel == 19)
			{
				GameLogic.Singleton.Award23 = true;
			}
			
			if (Application.loadedLevel == 23 && ChoosenPath == Award22States.NONE)
				ChoosenPath = aState;
			
		}
	}
}

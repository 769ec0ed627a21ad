using System;
using UnityEngine;

public class HUDFPS : MonoBehaviour
{
    public UILabel NGUIText;
    private float accum;
    private int frames;
    private float timeleft;
	public float updateInterval = 0.5f;

    // Use this for initialization
    private void Start()
    {
        // With no label to write to, the component disables itself and never measures.
        if (!NGUIText)
        {
            enabled = false;
            return;
        }
        timeleft = updateInterval;
    }

    // Update is called once per frame
    private void Update()
    {
        timeleft -= Time.deltaTime;
        // Adds this frame's rate scaled by timeScale, e.g. deltaTime 0.02 at timeScale 1 adds 50.
        accum += Time.timeScale/Time.deltaTime;
        ++frames;
        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
            // display two fractional digits (f2 format)
            var fps = accum/frames;
			var format = String.Format("{0:F2} FPS", fps);
			NGUIText.text = format;
			
			if(fps < 10)
				NGUIText.material.color = Color.red;
			else
				if(fps < 30)
				NGUIText.material.color = Color.yellow;
			else
				NGUIText.material.color = Color.green;
            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }
}

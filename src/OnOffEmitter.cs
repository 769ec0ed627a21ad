/*
 * Cycles a set of particle emitters, a panel's materials and a collider object between on and off.
 * Unless ForceFireOffStart is set, Start launches a delay coroutine and polls Monitor every 0.02
 * s. The flags m_showOnState and m_showOffState hand control from one coroutine to the next, so
 * after StartDelay the emitter stays off for RangeOff seconds, then on for RangeOn seconds, and
 * repeats. With a BatteryLight, the off phase refills the slider tick by tick. The public TurnOn
 * and TurnOff methods and their timed forms switch the visuals without changing either cycle flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OnOffEmitter : MonoBehaviour
{
    public MultiSwitchMetaRef MetaRef;
    public enum PanelColors { RED,BLUE,GREEN}
    public PanelColors PanelColor;
    public UISlider BatteryLight;
    public Collider ColliderObj;

    public float RangeOn = 1.0f;
    public float RangeOff = 2.0f;
    public float StartDelay;

    public bool HasPrewarm;
    public float PreWarmDelay;

    [SerializeField]
    public List<ParticleSystem> OnParticlePrefabs;

    private bool m_isAlwaysOn = false;
    private bool m_isDelayOff = false;
    private bool m_showOnState = false;
    private bool m_showOffState = false;

    private bool m_batteryTickOn = false;
    private float m_batteryRangeOn;
    private float m_batteryLife;

    public bool ForceFireOffStart = false;

    void Start()
    {
        // Objects whose name contains BURNER skip all setup, so they neither cycle nor poll
        // Monitor and change only through the public methods.
        if (this.name.ToUpper().Contains("BURNER"))
        {
            return;
        }

        // For TESLA objects a battery tick lasts a tenth of RangeOff, and the emitter list is
        // rebuilt from every child particle system, replacing the assigned list.
        if (this.name.ToUpper().Contains("TESLA"))
        {
            m_batteryRangeOn = RangeOff / 10;

            OnParticlePrefabs.Clear();
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>())
            {
                OnParticlePrefabs.Add(p);
            }
        }

        if (!m_isAlwaysOn && ForceFireOffStart == false)
        {
            StartCoroutine("startDelay");
        }

        // Forced off: the emitters start hidden, and since no delay coroutine runs, m_isDelayOff
        // stays false and Monitor never starts the cycle.
        if (!m_isAlwaysOn && ForceFireOffStart)
        {
            HideParticles();
            m_showOnState = false;
            m_showOffState = false;
        }

        InvokeRepeating("Monitor", 0.02f, 0.02f);
    }

    IEnumerator startDelay()
    {
        yield return new WaitForSeconds(StartDelay);
        // Opens the cycle with an off phase, which Monitor starts on its next poll.
        m_isDelayOff = true;
        m_showOffState = true;
    }

    /// <summary>
    /// Each flag starts its coroutine once and is cleared at once, so later polls do not start a
    /// second copy; the coroutines set the opposite flag when they finish, which chains the phases.
    /// </summary>
    void Monitor()
    {
        if (m_isDelayOff && m_showOnState)
        {
            StartCoroutine("ShowParticlesForSeconds");
            m_showOnState = false;
        }

        if (m_isDelayOff && m_showOffState)
        {
            StartCoroutine("HideParticlesForSeconds");
            m_showOffState = false;
        }

        if (m_batteryTickOn)
        {
            StartCoroutine("BatteryTick");
            m_batteryTickOn = false;
        }

    }

    IEnumerator ShowParticlesForSeconds()
    {
        ShowParticles();

        // With the defaults RangeOn 1 and RangeOff 2, a full on-off cycle takes 3 s.
        yield return new WaitForSeconds(RangeOn);

        m_showOnState = false;
        m_showOffState = true;
    }

    IEnumerator HideParticlesForSeconds()
    {
        if (null != BatteryLight)
        {
            // The off phase empties the battery light and starts the ticks that refill it during
            // the wait.
            BatteryLight.sliderValue = 0;
            m_batteryLife = 0;
            m_batteryTickOn = true;
        }

        HideParticles();

        yield return new WaitForSeconds(RangeOff);
        
        m_showOffState = false;
        m_showOnState = true;
    }

    IEnumerator BatteryTick()
    {
        // Each tick adds its wait time to m_batteryLife, so ten ticks reach the RangeOff cap; the
        // slider itself gains 0.1 per tick.
        m_batteryLife += m_batteryRangeOn;
        BatteryLight.sliderValue += 0.1f;

        yield return new WaitForSeconds(m_batteryRangeOn);

        // Ticking re-arms through Monitor until the accumulated life reaches RangeOff.
        if (m_batteryLife >= RangeOff)
        {
            m_batteryTickOn = false;
        }
        else
        {
            m_batteryTickOn = true;
        }
    }

    void ShowParticles()
    {
        
        if (null != BatteryLight)
        {
            // Switching on shows a full battery; because m_batteryLife is set to RangeOff, a tick
            // that resumes after this stops instead of re-arming.
            m_batteryTickOn = false;
            m_batteryLife = RangeOff;
            BatteryLight.sliderValue = 1;
        }

        foreach (ParticleSystem p in OnParticlePrefabs)
        {
            if (null != p)
            {
                p.enableEmission = true;
            }
        }

        if (null != MetaRef)
        {
            // The panel is found by the child name mesh_panel each time, and its two material
            // slots are replaced with the colour's panel and switch materials.
            Transform mesh_panel = transform.FindChild("mesh_panel");
            if (null != mesh_panel)
            {
                if (PanelColor == PanelColors.RED)
                {
                    Material[] mats = { MetaRef.m_switchPanelRed, MetaRef.m_switchMatRed };
                    mesh_panel.renderer.materials = mats;
                }
                if (PanelColor == PanelColors.BLUE)
                {
                    Material[] mats = { MetaRef.m_switchPanelBlue, MetaRef.m_switchMatBlue };
                    mesh_panel.renderer.materials = mats;
                }
                if (PanelColor == PanelColors.GREEN)
                {
                    Material[] mats = { MetaRef.m_switchPanelRed, MetaRef.m_switchMatGreen };
                    mesh_panel.renderer.materials = mats;
                }
            }
        }


        // The collider object is active only while the emitter is on; HideParticles deactivates it
        // again.
        ColliderObj.gameObject.SetActiveRecursively(true);
    }

    private void HideParticles()
    {
        foreach (ParticleSystem p in OnParticlePrefabs)
        {
            if (null != p)
            {
                p.enableEmission = false;
            }
        }

        if (null != MetaRef)
        {
            Transform mesh_panel = transform.FindChild("mesh_panel");
            if (null != mesh_panel)
            {
                Material[] mats = { MetaRef.m_switchPanelDefault, MetaRef.m_switchMatDefault };
                mesh_panel.renderer.materials = mats;
            }
        }


        ColliderObj.gameObject.SetActiveRecursively(false);
    }

    public void TurnOnWhenExpires(float t)
    {
        // The timed forms only delay the switch and leave the running cycle as it is, so the
        // cycle's next phase still switches state on its own schedule.
        StartCoroutine(ShowParticlesAfterSeconds(t));
    }

    public void TurnOn()
    {
        ShowParticles();
    }

    public void TurnOffWhenExpires(float t)
    {
        StartCoroutine(HideParticlesAfterSeconds(t));
    }

    public void TurnOff()
    {
        HideParticles();
    }

    IEnumerator ShowParticlesAfterSeconds(float t)
    {
        yield return new WaitForSeconds(t);

        ShowParticles();
    }

    IEnumerator HideParticlesAfterSeconds(float t)
    {
        yield return new WaitForSeconds(t);

        HideParticles();
    }


}

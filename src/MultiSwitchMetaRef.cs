/*
 * Only stores materials and particle objects set in the inspector for switch colours, switch
 * panels, trim lighting in its off and on states, and checkpoints; it has no behaviour, so any
 * user reads the public fields directly.
 */
using UnityEngine;

public class MultiSwitchMetaRef : MonoBehaviour {

    public Material m_switchMatRed;
    public Material m_switchMatGreen;
    public Material m_switchMatBlue;
    public Material m_switchMatDefault;
    public GameObject m_particleRedUp;
    public GameObject m_particleRedDown;
    public GameObject m_particleBlueUp;
    public GameObject m_particleBlueDown;


    public Material m_switchPanelRed;
    public Material m_switchPanelBlue;
    public Material m_switchPanelDefault;

    public Material m_switchTrimRed;
    public Material m_switchTrimBlue;
    public Material m_switchTrimLighting;
    public Material m_switchTrimLightingAngle;
    public Material m_switchTrimLightingOn;
    public Material m_switchTrimLightingAngleOn;

    public Material m_checkpoint_off;
    public Material m_checkpoint_on;
}

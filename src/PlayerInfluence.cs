using UnityEngine;



/// <summary>
/// Marker component with no behaviour; PlayerEntity references it by type.
/// </summary>
public class PlayerInfluence : MonoBehaviour
{
    /// <summary>
    /// Unity Method  Use this for initialization
    /// </summary>
    private void Start()
    {
    }

    /// <summary>
    /// Unity Method  Update is called once per frame
    /// </summary>
    private void Update()
    {
    }
}

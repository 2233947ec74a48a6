using UnityEngine;
using Mirror;

public class EffectControl : MonoBehaviour
{
    public GameObject playerCamera;
    [SerializeField] private ParticleSystem knifeSlash;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Moves the slash to the hit point and turns it to face back toward the camera.
    /// </summary>
    public void PlayKnifeSlash(Vector3 worldPosition)
    {
        knifeSlash.
            transform.position = worldPosition;
        // LookRotation of the reversed camera forward points the effect at the viewer.
        knifeSlash.
            transform.rotation =
            Quaternion.LookRotation(
            playerCamera.
                transform.forward * -1);
        knifeSlash.Play();
    }
}

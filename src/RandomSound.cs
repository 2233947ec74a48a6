/*
 * Plays one clip chosen uniformly from clips. Random.Range on ints excludes the upper bound, so
 * every index can be picked.
 */
using UnityEngine;

public class RandomSound : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip[] clips;

    public void PlaySound()
    {
        audioSource.PlayOneShot(clips[Random.Range(0, clips.Length)]);
    }
}

/*
 * Plays a named clip once through the object's AudioSource, unless sound effects are switched off
 * globally.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundManager : MonoBehaviour
{
    public AudioClip[] Clips;

    public void PlaySound(string name)
    {
        if (!GlobalVars.Instance.SoundEffectsOn)
        {
            return;
        }

        // Names must match exactly; an unknown name plays nothing.
        foreach (AudioClip clip in Clips)
        {
            if (clip.name == name)
            {
                GetComponent<AudioSource>().PlayOneShot(clip);
                return;
            }
        }
    }
}

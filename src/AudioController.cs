/*
 * Plays clips through a growing pool of AudioSource components on child GameObjects. PlaySound
 * takes the first pooled source that is not playing, or creates and adds a new one. It then sets
 * clip, loop, volume and pitch, starts the source and returns it as a handle. Sources are never
 * removed, so the pool only grows to the largest number of its sounds playing at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioController : MonoBehaviour {

	public AudioSource PlayRandomSound(AudioClip[] newClips, bool loop = false, float newVolume = 1f, float newPitch = 1f) {
		// Random.Range with int arguments excludes the upper bound, so any element can be picked;
		// the array must not be empty.
		return PlaySound (newClips [Random.Range (0, newClips.Length)], loop, newVolume, newPitch);
	}

	
	public AudioSource  PlaySound (AudioClip newClip, bool loop = false, float newVolume = 1f, float newPitch = 1f) {
		AudioSource source = FindFreeChannel();
		source.clip = newClip;
		source.loop = loop;
		source.volume = newVolume;
		source.pitch = newPitch;
		
		source.Play ();

		return source;
	}
	
	public void StopSound (AudioSource source) {
		FindSource (source).Stop ();
	}
	
	public AudioSource FindSource (AudioSource source) {
		for (int i = 0; i < channels.Count; i++) {
			if (channels [i] == source) {
				return channels [i];
			}
		}
		return null;
	}
	
	List <AudioSource>  channels = new List<AudioSource>();

	AudioSource CreateNewChannel() {
		GameObject newAudioSourceObject = new GameObject ("AudioSource" + channels.Count);
		return CreateNewChannel (newAudioSourceObject);
	}

	AudioSource CreateNewChannel(GameObject sourceGO) {
		AudioSource source = sourceGO.AddComponent<AudioSource>();
		sourceGO.transform.parent = transform;
		
		return source;
	}

	AudioSource FindFreeChannel() {
		// find free channel, create list of used/stopped channels.
		for (int i = 0; i < channels.Count; i++) {
			if (channels[i].isPlaying == false) {
				
				return channels[i];
			}
		}
		
		AudioSource tmpAudioSource = CreateNewChannel();
		channels.Add (tmpAudioSource);
		
		return tmpAudioSource;
	}
}

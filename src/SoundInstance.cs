/*
 * Keeps a registered audio source in step with game pause and time scale, and destroys its object
 * once playback ends. Awake adds the instance to Main.sounds and OnDestroy removes it.
 */
using UnityEngine;

public class SoundInstance : MonoBehaviour
{
	[System.NonSerialized] public AudioSource audioSource;
	[System.NonSerialized] public bool keepBetweenScenes = false;
	[System.NonSerialized] public float timescalePower = 1f;
	[System.NonSerialized] public float initialPitch = 1f;

	public void Awake()
	{
		audioSource = GetComponent<AudioSource>();
		Main.sounds.Add(this);
	}

	public void Update()
	{
		if (!Main.isPaused)
		{
			if (Main.wasPaused)
			{
				audioSource.UnPause();
			}
			// timescalePower blends the pitch between 1 and Time.timeScale; for example, a power
			// of 0.5 at a time scale of 0.5 gives 0.75.
			float pitch = (timescalePower == 1f) ? Time.timeScale : ((timescalePower == 0f) ? 1f : Mathf.Lerp(1f, Time.timeScale, timescalePower));
			audioSource.pitch = initialPitch * pitch;
			if (!audioSource.isPlaying)
			{
				Destroy(gameObject);
			}
		}
		else if (!Main.wasPaused)
		{
			audioSource.Pause();
		}
	}
	
	public void OnDestroy()
	{
		Main.sounds.Remove(this);
	}
}

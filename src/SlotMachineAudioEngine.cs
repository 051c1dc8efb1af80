/*
 * Plays the machine's spin music and reel stop sounds. Init adds the bundle's Spin.wav and
 * FreeSpin.wav to a music category and subscribes to the machine's spin, reel pre-stop and
 * instructions-complete events. Each spin picks the free or normal track and cross-fades to it, or
 * restores and unpauses it if it is already current; when instructions complete, that music fades
 * to zero over one second after a four-second delay and then pauses. OnDestroy unsubscribes and
 * removes the category.
 */
using UnityEngine;
using System;

public class SlotMachineAudioEngine : MonoBehaviour
{
	private SlotMachine slotMachine;
	private AudioSource machine;
	private GameObject audioControllerGameObject;
	private AudioController audioController;
	private string musicCategory = "SlotMachine_Music";
	private AudioObject musicAudioObject;
	private LTDescr currentMusicTween;

	private float lastAudioTime;

	public void Init(SlotMachine p_slotMachine)
	{
		slotMachine = p_slotMachine;

		AudioCategory musicAudioCategory = AudioController.NewCategory(musicCategory);
		AudioController.AddToCategory(musicAudioCategory, 
			slotMachine.assetsManager.GetAsset<AudioClip>("Spin.wav"), 
			"Spin");
		AudioController.AddToCategory(musicAudioCategory, 
			slotMachine.assetsManager.GetAsset<AudioClip>("FreeSpin.wav"), 
			"FreeSpin");
		
		slotMachine.spinEvent += OnSpin;

		slotMachine.instructionsManager.instructionsCompleteEvent += OnInstructionsComplete;
		slotMachine.reelPreStopEvent += OnReelPreStopEvent;
	}


	private void OnInstructionsComplete (GameInstructionsManager p_instructionsManager)
	{
		AudioObject currentObj = AudioController.GetCurrentMusic();
		if(currentObj != null)
		{
			// Cancels an earlier fade so two tweens never drive the same volume.
			if(currentMusicTween != null)
			{
				LeanTween.cancel(currentMusicTween.id);
			}
			
			if(currentObj.audioID == "Spin" || currentObj.audioID == "FreeSpin")
			{
				currentMusicTween = LeanTween.value(currentObj.gameObject, currentObj.volume, 0, 1)
				.setDelay(4)
				.setOnUpdate
				(
					delegate(float p_value, object p_obj)
					{
						// Rechecked on every update and at completion, so the tween only changes
						// the object while it still carries a spin track ID.
						if(currentObj.audioID == "Spin" || currentObj.audioID == "FreeSpin")
						{
							currentObj.volume = p_value;
						}
					}
				)
				.setOnComplete
				(
					delegate()
					{
						if(currentObj.audioID == "Spin" || currentObj.audioID == "FreeSpin")
						{
						currentObj.Pause();
						}
					}
				);
			}
		}
	}

	private void OnReelPreStopEvent (SlotMachine p_slotMachine, SlotMachineReel p_reel)
	{
		AudioController.Play("ReelStop");
	}

	private void OnDestroy()
	{
		if(slotMachine != null)
		{
			slotMachine.spinEvent -= OnSpin;
			slotMachine.instructionsManager.instructionsCompleteEvent -= OnInstructionsComplete;
			slotMachine.reelPreStopEvent -= OnReelPreStopEvent;
		}

		// A NullReferenceException from the removal is ignored so teardown continues.
		try
		{
			AudioController.RemoveCategory(musicCategory);
		}
		catch (NullReferenceException)
		{
			// Ignored
		}
	}

	private void OnSpinComplete(SlotMachine p_slotMachine, SlotMachine.SpinConfig p_spinConfig)
	{
		
	}

	private void OnSpin(SlotMachine p_slotMachine, SlotMachine.SpinConfig p_spinConfig)
	{
		string musicName;
		if(p_spinConfig.free)
		{
			musicName = "FreeSpin";
		}
		else
		{
			musicName = "Spin";
		}

		// Cancels a pending fade from the last spin so it cannot pause the new spin's music.
		if(currentMusicTween != null)
		{
			LeanTween.cancel(currentMusicTween.id);
		}
		AudioObject currentObj = AudioController.GetCurrentMusic();
		
		if(currentObj != null)
		{
			// If the same track is current, it may have been faded and paused, so volume goes back
			// to 1 and it resumes instead of restarting.
			if(currentObj.audioID != musicName)
			{
				AudioController.Instance.musicCrossFadeTime = 0.5f;
				AudioObject newObj = AudioController.PlayMusic(musicName, slotMachine.transform);
				if(newObj != null)
				{
					newObj.audioItem.Loop = AudioItem.LoopMode.LoopSequence;
				}
			}
			else
			{
				currentObj.volume = 1;
				currentObj.Unpause();
			}
		}
		else
		{
			AudioController.Instance.musicCrossFadeTime = 0.5f;
			AudioObject newObj = AudioController.PlayMusic(musicName, slotMachine.transform);
			if(newObj != null)
			{
				newObj.audioItem.Loop = AudioItem.LoopMode.LoopSequence;
			}
		}
	}
}

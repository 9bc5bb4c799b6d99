/*
 * Defines a record that pairs an AudioSource with a non-playing timer starting at zero, plus
 * integer IDs for five audio groups and their count.
 */
using System.Collections.Generic;// List

using UnityEngine;

public class AudioCurrentlyPlayingIc
{
	public AudioSource mAudioSource;
	public float mNonPlayingTimer;

	public AudioCurrentlyPlayingIc(AudioSource pAudioSrc) {
		mAudioSource = pAudioSrc;
		mNonPlayingTimer = 0.0f;
	}
};

public class AudioGroupsIc
{
	public const int Music = 0;
	public const int Sfx = 1;
	public const int AmbientMusic = 2;
	public const int UI = 3;
	public const int Voice = 4;
	public const int GroupCount = 5;
}

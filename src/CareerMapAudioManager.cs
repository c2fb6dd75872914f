/*
 * Fades the career map's background music in and out according to where the camera sits along the
 * current stage, and keeps one looping track playing per stage. FadeBGMusic is meant to be called
 * every frame with the stage list and camera. It tracks which stage is visible and swaps tracks
 * when the camera crosses a stage's start or end marker. Tracks are registered through AddMusic at
 * indexes that match the stage list. StopAllCareerMapSFX halts every registered track and zeroes
 * the global music volume.
 */
using UnityEngine;
using System.Collections.Generic;
using SelneRa;

public class CareerMapAudioManager : MonoBehaviour
{
    /// <summary>
    /// Index shared by the stage list and mSoundTracks, so track i is assumed to belong to stage i;
    /// it only moves by one per frame as the camera crosses markers.
    /// </summary>
    private int mVisibleStageIndex;
    private AudioSource mAudio;
    
    [Range(0, 1)]
    public float _MinVolume = 0.05f; //The minimum volume to play the bg music
    [Range(0, 1)]
    public float _MaxVolume = 1.0f; //The maximum volume to play the bg music
    [Range(-20, 20)]
    public float _MainMenuBGVolume = 1.0f;

    private float mVolume;
    private float mCameraPosZ;
    private float mStartPosZ;
    private float mEndPosZ;
    private float mMidPosZ;
    /// <summary>
    /// Static, so it is shared by every instance and survives this object; once true, the initial
    /// PlayMusic call in FadeBGMusic is skipped.
    /// </summary>
    public static bool _FadeBGStarted = false;
    private List<AudioClip> mSoundTracks = new List<AudioClip>();

    /// <summary>
    /// Done each frame to fade BG using the distance from camera to the start and end of stage
    /// </summary>
    /// <param name="careerStage">List of all the career stages</param>
    /// <param name="camera">Camera for distance calculations</param>
    public void FadeBGMusic(List<CareerStage> careerStage, Transform camera)
    {
        if (careerStage.Count > 0 && careerStage[mVisibleStageIndex] != null)
        {
            if(!SelneRa.AudioController.SoundMuted)
            {
              mCameraPosZ = camera.position.z;
              mStartPosZ = careerStage[mVisibleStageIndex]._StartMarker.position.z;
              mEndPosZ = careerStage[mVisibleStageIndex]._EndMarker.position.z;
              mMidPosZ = careerStage[mVisibleStageIndex].transform.position.z;

              // Progress of the camera between the start and end markers decides which half of the
              // fade curve applies; the volume ramps up to 1 at the stage's middle and back down
              // to 0 at its end. Example: start 0, mid 50, end 100, camera 25 gives 0.25, so
              // volume 25/50 = 0.5; camera 80 gives 0.8, so (80-100)/(50-100) = 0.4.
              mVolume = (mCameraPosZ - mStartPosZ) / (mEndPosZ - mStartPosZ);
              if (mVolume < 0.5f)
              {
            	mVolume = (mCameraPosZ - mStartPosZ) / (mMidPosZ - mStartPosZ);
              }
              else
              {
            	mVolume = (mCameraPosZ - mEndPosZ) / (mMidPosZ - mEndPosZ);
              }
              
              if (!_FadeBGStarted)
              {
                // The track starts at full volume; the clamp below brings it into range on a later
                // frame.
                if (mVisibleStageIndex < mSoundTracks.Count)
                {
                    mAudio = SelneRa.AudioController.PlayMusic(mSoundTracks[mVisibleStageIndex], "Enviormental", true, 1.0f);
                    _FadeBGStarted = true;
                }
              }
              
              // Crossing a marker stops this stage's track and starts the neighbour's at volume 0;
              // no volume is applied this frame, so it fades in from the next call.
              if (camera.position.z > careerStage[mVisibleStageIndex]._EndMarker.position.z && mVisibleStageIndex < careerStage.Count - 1)
              {
                SelneRa.AudioController.Stop(mSoundTracks[mVisibleStageIndex]);
                mVisibleStageIndex++;
                mAudio = SelneRa.AudioController.PlayMusic(mSoundTracks[mVisibleStageIndex], "Enviormental", true, 0.0f);
              }
              else if (camera.position.z < careerStage[mVisibleStageIndex]._StartMarker.position.z && mVisibleStageIndex > 0)
              {
                SelneRa.AudioController.Stop(mSoundTracks[mVisibleStageIndex]);
                mVisibleStageIndex--;
                mAudio = SelneRa.AudioController.PlayMusic(mSoundTracks[mVisibleStageIndex], "Enviormental", true, 0.0f);
              }
              else
              {
                // Clamps to the range [_MinVolume, _MaxVolume], which also catches values below 0
                // or above 1 from the fade formula.
                if (mVolume < _MinVolume)
                {
                    mVolume = _MinVolume;
                }
                else if (mVolume > _MaxVolume)
                {
                    mVolume = _MaxVolume;
                }
              
                // Set only while the camera stays inside the current stage, and skipped until a
                // track has been started so the source is assigned.
                if (mAudio != null)
                {
                    mAudio.volume = mVolume;
                }
              }
            }
        }
    }
    
    public void StopAllCareerMapSFX()
    {
        
        foreach (AudioClip clip in mSoundTracks)
        {
             SelneRa.AudioController.Stop(clip);
        }
        
        // Music volume is zeroed only while music is unmuted.
        if(!SelneRa.AudioController.MusicMuted)
        {
              SelneRa.AudioController.MusicVolume = 0.0f;
        }
    }
    
    public void AddMusic(AudioClip clip, int index)
    {
        // List.Insert shifts later tracks up and throws if index is greater than the current
        // count, so tracks must be added with indexes no larger than the number already added.
        mSoundTracks.Insert(index, clip);
    }
}

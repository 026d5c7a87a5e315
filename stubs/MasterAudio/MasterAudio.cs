// Stand-in for Dark Tonic's Master Audio (DarkTonic.MasterAudio): prints the music and sounds the game
// triggers and keeps the playlist volume and the mute state.
using System;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        public static float PlaylistMasterVolume { get; set; } = 1f;
        public static bool MixerMuted { get; private set; }

        static MasterAudio()
        {
            Engine.Cleared += () => MixerMuted = false;
        }

        public static void TriggerPlaylistClip(string playlistName, string clipName)
        {
            Console.WriteLine("music: " + playlistName + ": " + clipName);
        }

        public static void PlaySoundAndForget(string soundGroupName) => Console.WriteLine("sound: " + soundGroupName);

        public static void MuteEverything()
        {
            MixerMuted = true;
            Console.WriteLine("audio: muted");
        }

        public static void UnmuteEverything()
        {
            MixerMuted = false;
            Console.WriteLine("audio: unmuted");
        }
    }
}

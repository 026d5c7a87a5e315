// Stand-in for UnityEngine.Audio's mixer snapshot: a transition prints the snapshot's name.
using System;

namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        public AudioMixerSnapshot(string name) { this.name = name; }

        public void TransitionTo(float timeToReach) => Console.WriteLine("snapshot: " + name);
    }
}

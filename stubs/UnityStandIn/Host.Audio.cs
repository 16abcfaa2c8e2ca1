// Stand-in for Unity (not Unity): the host's side of audio: making clips (imported assets in
// Unity) and reading which one-shots a source played.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandIn
{
    public static partial class Host
    {
        public static AudioClip Clip(string name, float length) => new AudioClip(name, length);

        public static IReadOnlyList<AudioClip> OneShots(AudioSource source) => source.OneShots;
    }
}

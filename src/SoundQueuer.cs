/*
 * Spaces out repeated sound effects: PlaySound only counts a request per name, capped at
 * maxSounds, and Update plays at most one pending copy of each name per call, once more than delay
 * has passed since that name last played.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;

namespace CastleWar
{
    class SoundQueuer
    {
        class QueuedSound
        {
            public int Count { get; set; }

            public SoundEffect Sound { get; set; }

            public double lastPlayed;
        }

        IDictionary<string, QueuedSound> sounds;

        double delay;

        int maxSounds;

        public SoundQueuer(double delay, int maxSounds)
        {
            this.sounds = new Dictionary<string, QueuedSound>();

            this.delay = delay;
            this.maxSounds = maxSounds;
        }

        public void Update(double time)
        {
            foreach (var pair in this.sounds)
            {
                QueuedSound sound = pair.Value;

                // lastPlayed starts at 0, so a name's first play needs a time above delay.
                if (sound.Count > 0 && time - sound.lastPlayed > this.delay)
                {
                    sound.Sound.Play();
                    sound.lastPlayed = time;
                    
                    sound.Count -= 1;
                }
            }
        }

        public void PlaySound(SoundEffect sound, string name)
        {
            QueuedSound qsound;

            // The first sound registered under a name is kept; later calls with that name add to
            // its count but do not replace the effect.
            if (!this.sounds.TryGetValue(name, out qsound))
            {
                qsound = new QueuedSound();
                qsound.Sound = sound;

                this.sounds[name] = qsound;
            }

            if (qsound.Count < this.maxSounds)
            {
                qsound.Count += 1;
            }
        }
    }
}

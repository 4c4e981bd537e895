/*
 * Wraps XACT audio in static state: Initialize loads the engine, wave bank and sound bank that
 * every other method uses, so it must run first. Update is meant to be called each frame, and
 * Shutdown disposes the three objects in reverse order of creation.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Dorsalix
{
    public static class SoundManager
    {
        private static AudioEngine engine;
        private static WaveBank wavebank;
        private static SoundBank soundbank;

        /// <summary>
        /// Returns a cue without playing it; any exception from GetCue, such as an unknown name,
        /// yields null, so callers must check the result.
        /// </summary>
        public static Cue getSound(String name)
        {
            Logger.writeString("getSoung: " + name);

            //get a sound and return handle.  will return null if sound doesn't exist!
            try
            {
                return soundbank.GetCue(name);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void Play(String name)
        {
            Logger.writeString("playSound: " + name);

            //play a sound.
            soundbank.PlayCue(name);
        }

        /// <summary>
        /// The cue's "Volume" variable is set before Play so the sound starts at that level; unlike
        /// getSound, a failing lookup here throws.
        /// </summary>
        public static void Play(String name, float vol)
        {
            Logger.writeString("playSound: " + name + "  vol:" + vol.ToString());

            Cue new_cue = soundbank.GetCue(name);
            new_cue.SetVariable("Volume", vol);

            new_cue.Play();
        }


        public static void Stop(Cue cue)
        {
            cue.Stop(AudioStopOptions.Immediate);
        }

        public static void Initialize(String setupfile, String waveb, String soundb)
        {
            engine = new AudioEngine(setupfile);
            wavebank = new WaveBank(engine, waveb);
            soundbank = new SoundBank(engine, soundb);
        }

        public static void Update()
        {
            engine.Update();
        }

        public static void Shutdown()
        {
            soundbank.Dispose();
            wavebank.Dispose();
            engine.Dispose();
        }

        public static void setGlobalVariable(String name, float val)
        {
            engine.SetGlobalVariable(name, val);
        }
    }
}

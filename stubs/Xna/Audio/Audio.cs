// A stand-in for the XACT audio classes of XNA Framework 3.1: engine and banks take their file paths
// without reading them, and every cue plays silence while keeping its own state.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions
    {
        Immediate = 1,
    }

    /// <summary>
    /// The audio engine; it keeps the global variables set on it.
    /// </summary>
    public class AudioEngine : IDisposable
    {
        private Dictionary<string, float> globals = new Dictionary<string, float>();

        public AudioEngine(string settingsFile)
        {
        }

        public void Update()
        {
        }

        public void SetGlobalVariable(string name, float value)
        {
            globals[name] = value;
        }

        public void Dispose()
        {
        }
    }

    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Hands out a new cue for any name.
    /// </summary>
    public class SoundBank : IDisposable
    {
        public SoundBank(AudioEngine audioEngine, string filename)
        {
        }

        public Cue GetCue(string name)
        {
            return new Cue(name);
        }

        public void PlayCue(string name)
        {
            GetCue(name).Play();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A sound that plays silently from Play until Stop; its variables keep the values set.
    /// </summary>
    public class Cue : IDisposable
    {
        private Dictionary<string, float> variables = new Dictionary<string, float>();
        private bool playing;
        private bool paused;
        private bool stopped;
        private bool disposed;

        internal Cue(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public bool IsPlaying { get { return playing; } }
        public bool IsPaused { get { return paused; } }
        public bool IsStopped { get { return stopped; } }

        public void Play()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(Name);
            }
            playing = true;
            stopped = false;
        }

        public void Pause()
        {
            paused = playing;
        }

        public void Resume()
        {
            paused = false;
        }

        public void Stop(AudioStopOptions options)
        {
            stopped = true;
            playing = false;
            paused = false;
        }

        public void SetVariable(string name, float value)
        {
            variables[name] = value;
        }

        public void Dispose()
        {
            Stop(AudioStopOptions.Immediate);
            disposed = true;
        }
    }
}

// Stand-in for the FonixTalk speech engine that SharpTalk wraps: the native engine is Windows only
// and sends sound to the sound device, so this one writes to the console what it would say.
using System;

namespace SharpTalk
{
    public enum TtsVoice : uint
    {
        Paul,
        Betty,
        Harry,
        Frank,
        Dennis,
        Kit,
        Ursula,
        Rita,
        Wendy
    }

    public class FonixTalkEngine : IDisposable
    {
        private readonly TtsVoice _voice;

        public FonixTalkEngine() : this(200, TtsVoice.Paul)
        {
        }

        public FonixTalkEngine(uint rate, TtsVoice voice)
        {
            Rate = rate;
            _voice = voice;
        }

        public uint Rate { get; set; }

        public void Speak(string text)
        {
            // The native engine reads the text as a C string: up to the first NUL
            int end = text.IndexOf('\0');
            Console.WriteLine($"FonixTalk ({_voice}, {Rate} wpm) speaks: {(end < 0 ? text : text.Substring(0, end))}");
        }

        /// <summary>
        /// Returns at once, while SharpTalk's Sync waits for queued speech.
        /// </summary>
        public void Sync()
        {
            Console.WriteLine($"FonixTalk ({_voice}): sync");
        }

        public void Dispose()
        {
            Console.WriteLine($"FonixTalk ({_voice}): disposed");
        }
    }
}

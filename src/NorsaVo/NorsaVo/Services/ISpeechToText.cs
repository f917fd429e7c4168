namespace NorsaVo.Services
{
    /// <summary>
    /// Gets the recognised text, or null when nothing was recognised.
    /// </summary>
    public delegate void ISpeechToTextResult(string text);

    public enum SpeechToTextStatus
    {
        isUse,
        notWork,
        notWorkService,
        notSupport
    }

    public interface ISpeechToText
    {
        SpeechToTextStatus StartSpeechToText(ISpeechToTextResult onSpeechToTextResult, string speakNow);
        SpeechToTextStatus StartTvSpeechToText(ISpeechToTextResult onSpeechToTextResult, string speakNow);
        void StopSpeechToText();
    }
}

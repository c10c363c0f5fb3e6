/*
 * Describes an audio stream and turns it into one display line. formatDescription writes the
 * stream number, then the name and language when they hold text. It then hands the builder to
 * printTechnical for sample rate, channel layout and codec, giving for example "#1: English, 48
 * kHz stereo aac".
 */
using EngineCommon.Audio;
using static EngineCommon.Audio.AudioTrackExt;

namespace EngineCommon.Audio;

public interface iAudioTrack
{
    string name { get; }
    string language { get; }
    string codec { get; }
    int sampleRate { get; }
    byte channels { get; }
    int stream { get; }
}

public static class AudioTrackExt
{
    public static string formatDescription(this iAudioTrack track)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        sb.AppendFormat("#{0}: ", track.stream);

        if (!string.IsNullOrWhiteSpace(track.name))
        {
            sb.AppendFormat("{0}, ", track.name);
        }
        if (!string.IsNullOrWhiteSpace(track.language))
        {
            sb.AppendFormat("{0}, ", track.language);
        }

        printTechnical(sb, track);

        return sb.ToString();
    }
    static void printTechnical(System.Text.StringBuilder sb, iAudioTrack track)
    {
        if (track.sampleRate != 0)
        {
            // Rounds to one decimal, half away from zero: 11025 gives 11.025, times ten is 110.25,
            // which rounds to 110, so the text is "11 kHz".
            double userKHz = track.sampleRate / 1000.0;
            userKHz = System.Math.Round(userKHz * 10, System.MidpointRounding.AwayFromZero) / 10.0;
            sb.AppendFormat("{0} kHz ", userKHz);
        }

        // Zero channels writes nothing; 1, 2 and 6 get names, and any other count is printed as a
        // number.
        switch (track.channels)
        {
            default:
                sb.AppendFormat("{0} channels ", track.channels);
                break;
            case 1:
                sb.Append("mono ");
                break;
            case 2:
                sb.Append("stereo ");
                break;
            case 6:
                sb.Append("5.1 surround ");
                break;
            case 0:
                break;
        }

        // The codec ends the line with no separator after it.
        sb.Append(track.codec);
    }
}

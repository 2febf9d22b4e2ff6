/*
 * Tests SoundPlayer against WAV files it writes to the temp folder. Wav builds a mono 16-bit PCM
 * file of silence with an 8000 Hz sample rate, sized from the requested milliseconds. The tests
 * cover loading and Duration, Play then Stop then Dispose, a sound set through SoundLocation that
 * loads only when played, volume round-trip, a missing file, and a file that is not a WAV. Host
 * error codes are read through GetError.
 */
extern alias symbian;

using System;
using System.IO;
using System.Text;
using Xunit;
using SoundPlayer = symbian::System.Media.SoundPlayer;

public class SoundPlayerTests
{
    private const int KErrNotSupported = -5, KErrNotReady = -18;

    // Writes a PCM WAV of silence: 8000 samples a second, mono, 16 bits, lasting the given milliseconds.
    private static string Wav(int milliseconds)
    {
        // 8000 samples a second × 2 bytes is 16000 bytes a second, or 16 a millisecond; for
        // example, 1500 ms gives 24000 bytes.
        int dataSize = 16 * milliseconds;
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
        using BinaryWriter wav = new BinaryWriter(File.Create(path));
        wav.Write(Encoding.ASCII.GetBytes("RIFF"));
        // The RIFF size excludes the 8-byte RIFF header. It is "WAVE" (4), the fmt chunk with its
        // header (24) and the data header (8) plus the data: 36 + dataSize.
        wav.Write(36 + dataSize);
        wav.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        // This is the length of the fmt chunk body, which is 16 bytes for plain PCM.
        wav.Write(16);
        wav.Write((short)1);     // PCM
        wav.Write((short)1);     // channels
        wav.Write(8000);         // samples a second
        wav.Write(16000);        // bytes a second
        wav.Write((short)2);     // block align
        wav.Write((short)16);    // bits a sample
        wav.Write(Encoding.ASCII.GetBytes("data"));
        wav.Write(dataSize);
        wav.Write(new byte[dataSize]);
        return path;
    }

    [Fact]
    public void AWavIsLoadedWithItsDuration()
    {
        SoundPlayer player = new SoundPlayer(Wav(1500));

        Assert.True(player.IsLoadCompleted);
        // Duration is in milliseconds and follows from the data size: 24000 bytes ÷ 16000 bytes a
        // second is 1500.
        Assert.Equal(1500, player.Duration());
        Assert.Equal(0, player.GetError());
    }

    [Fact]
    public void ALoadedSoundPlaysAndStops()
    {
        SoundPlayer player = new SoundPlayer(Wav(100));

        player.Play();
        player.Stop();

        Assert.Equal(0, player.GetError());
        bool disposed = false;
        // Dispose must raise the Disposed event; the flag records that it was raised.
        player.Disposed += (sender, e) => disposed = true;
        player.Dispose();
        Assert.True(disposed);
    }

    [Fact]
    public void ASoundNamedAfterConstructionIsLoadedWhenPlayed()
    {
        SoundPlayer player = new SoundPlayer();
        // Setting SoundLocation alone does not load; Play has to load the file before playing it.
        player.SoundLocation = Wav(100);

        player.Play();

        Assert.True(player.IsLoadCompleted);
        Assert.Equal(0, player.GetError());
    }

    [Fact]
    public void TheVolumeIsSetAndReadOnTheScaleOfTen()
    {
        SoundPlayer player = new SoundPlayer(Wav(100));

        player.SetVolume(3);
        Assert.Equal(3, player.GetVolume());
    }

    [Fact]
    public void AMissingFileThrowsFileNotFoundException()
    {
        Assert.Throws<FileNotFoundException>(() => new SoundPlayer(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav")));
    }

    [Fact]
    public void AFileThatIsNotAWavIsNotLoadedAndCannotPlay()
    {
        // GetTempFileName creates the file, so it exists. The text content makes loading fail with
        // KErrNotSupported, and a later Play reports KErrNotReady.
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "not a sound");
        SoundPlayer player = new SoundPlayer(path);

        Assert.False(player.IsLoadCompleted);
        Assert.Equal(KErrNotSupported, player.GetError());
        player.Play();
        Assert.Equal(KErrNotReady, player.GetError());
    }
}

using NSpeex;
using System;
using UnityEngine;
using ColabClient;

/// <summary>
/// This forwards WebSocket client events to Con, the CollabConnection.
/// </summary>
class UnityWebSocketCollabClient : WebSocketCollabClient
{
    SpeexDecoder Decoder;
    short[] DecodeBuffer = new short[1024 * 1024];
    AudioSource ASrc;
    AudioClip AC;
    int LastWrite;
    int AudioLoopPoint;

    public UnityWebSocketCollabClient()
    {
    }

    public void ChangeGroup(int GroupID)
    {


    }

    public void UpdateList()
    {
    }

    public override void ChannelsChanged()
    {
        Debug.Log("The channel list has changed - time to update it (Thread Safe)");
        // Thread Safety: It's worth noting that the Collab Client Model - specifically 
        // its settings and tree structure - cannot be modified from another thread - 
        // eg. the thread that is used to send values from the client
        Con.ChannelUpdateRequired = true;
    }

    private static BandMode GetBandMode(int sampleRate)
    {
        if (sampleRate <= 8000)
            return BandMode.Narrow;
        else if (sampleRate <= 16000)
            return BandMode.Wide;
        else
            return BandMode.UltraWide;
    }

    public override void NewSpeexData(byte[] buffer, int offset, ulong Sequence)
    {
        Debug.LogError("NEWSPEEXDATA");
        // Note this line as it is the basis of which decoder mode
        // should be used. You need to make sure that you know
        // whether you've used wide band (sampleRate = 16000), 
        // or ultra wide band (sampleRate = 32000) when you were encoding.
        // If you didn't actually do any band type specification when encoding
        // then it should be narrow band (sampleRate = 8000).
        if (Decoder == null)
        {
            // This is always 32000, giving UltraWide, to match the 32000 Hz clip created below.
            BandMode Mode = GetBandMode(32000);
            Decoder = new SpeexDecoder(Mode, true);
        }

        // Assume 16 bps.
        int len = Decoder.Decode(buffer, offset, buffer.Length - offset, DecodeBuffer, 0, false);

        if (AC == null)
        {
            // 441000 samples at 32000 Hz make a looping clip of about 13.8 seconds.
            AudioLoopPoint = 441000;
            AC = AudioClip.Create("Incoming Audio", AudioLoopPoint, 1, 32000, false);
        }

        float[] outb = new float[len];

        for (int i = 0; i < len; i++)
        {
            // This scales 16-bit samples to about -1..1, and -32768 lands slightly below -1.
            outb[i] = DecodeBuffer[i] / 32767f;
        }

        Debug.Log("Writing out a total of " + len + " bytes to the audio sample.");

        LastWrite = 0;
        if (ASrc != null)
        {
            // Audio is written 1024 samples ahead of where the source is playing.
            LastWrite = ASrc.timeSamples + 1024;
        }

        // A block that would run past the clip end goes to 0 instead of wrapping. For example, a
        // play position of 440000 gives 441024, which is past 441000.
        if (LastWrite + len > AudioLoopPoint)
        {
            Debug.Log("Forget this!");
            LastWrite = 0;
            AC.SetData(outb, LastWrite);
        }
        else
        {
            AC.SetData(outb, LastWrite);
        }

        if (ASrc == null)
        {
            // The AudioSource is added to the main camera on the first packet, after its data is
            // written, and loops.
            ASrc = Camera.main.gameObject.AddComponent<AudioSource>();

            if (ASrc != null)
            {
                ASrc.loop = true;
                ASrc.clip = AC;
                ASrc.Play();
            }
        }


    }

    public override void Connected(int Sess)
    {
        Con.HasConnected();
        base.Connected(Sess);
    }

    /// <summary>
    /// All user and channel changes end up raising the channel update flag.
    /// </summary>
    public override void UsersChanged()
    {
        ChannelsChanged();
    }

    public override void UserStateChanged(CollabClient.User U)
    {
        ChannelsChanged();
    }

    public override void ChannelAdded(CollabClient.Channel C)
    {
        ChannelsChanged();
    }

    public override void UserAdded(CollabClient.User U)
    {
        ChannelsChanged();
    }


    public override void ChannelRemoved(CollabClient.Channel C)
    {
        ChannelsChanged();
    }

    public override void UserRemoved(CollabClient.User U)
    {
        ChannelsChanged();
    }


    public override void NewTextMessage(String Msg, UInt32 From, bool IsPrivate)
    {
        if (Con == null)
        {
            Con = CollabConnection.Instance;
        }

        // From values above int.MaxValue turn negative after the cast.
        Con.TextMessageArrived(Msg, (int)From, IsPrivate);
    }

    public override CollabClient.IncomingVoice CreateIVoice()
    {
        // No IncomingVoice object is created.
        return null;
    }

}

using UnityEngine;
using System;

public abstract class CameraFeed
{
    /// <summary>
    /// Called when there is data in the stream
    /// </summary>
    /// <param name="image">The image</param>
    public delegate void FeedUpdate(byte[] image);
    public delegate void HistoryFeedUpdate(byte[] feeddata, DateTime ValidFrom, DateTime ValidTo);

    /// <summary>
    /// The Callback function
    /// </summary>
    protected FeedUpdate FrameCallback;
    /// <summary>
    /// DateTime.MinValue here means no range is cached.
    /// </summary>
    private DateTime RangeStart = DateTime.MinValue;
    private DateTime RangeEnd = DateTime.MinValue;
    private DateTime CurrentTime;
    private FeedUpdate HistoryFeedUpdateFunction;
    /// <summary>
    /// This is the Time.time when a history request was sent; -1 means none is outstanding.
    /// </summary>
    private float PendingUpdate = -1;

    /// <summary>
    /// Returns the Feed type
    /// </summary>
    public abstract CameraSystem.CamFeedType GetFeedType();

    /// <summary>
    /// The URL of the Web Camera . This should serve a JPG image when called.
    /// </summary>
    /// <returns>A URL for a Camera Capture URL. We need to know the source URL for load balancing on the CamInspect server.</returns>
    public abstract string GetFeedURL();

    /// <summary>
    /// Start the Feed
    /// </summary>
    public virtual bool Start(FeedUpdate Upd=null)
    {
        RangeStart = DateTime.MinValue;
        RangeEnd = DateTime.MinValue;
        return false;
    }

    public void SetCallback(FeedUpdate FB)
    {
        FrameCallback = FB;
    }

    /// <summary>
    /// Stop the feed, so the feed system doesn't do it.
    /// </summary>
    /// <returns>True/False if it stopped and can be resumed</returns>
    public abstract bool Stop();

    public abstract string GetStatus();

    public abstract bool FrameAt(DateTime DT, HistoryFeedUpdate Upd);

    public abstract bool IsPlaying();

    /// <summary>
    /// Widens the reported range so it always contains CurrentTime. Example: From 10:00:00, To
    /// 10:00:05 and CurrentTime 10:00:07 cache 10:00:00 to 10:00:07. HistoryFeedUpdateFunction must
    /// already be set by StartCameraStream.
    /// </summary>
    public void NewUpdate(byte[] buffer,DateTime From,DateTime To)
    {

        RangeStart = From;
        RangeEnd = To;
        double TotalUpdSec = (To - From).TotalSeconds;
        if (RangeStart > CurrentTime)
            RangeStart = CurrentTime;
        if (RangeEnd < CurrentTime)
            RangeEnd = CurrentTime;
        if ((RangeEnd - RangeStart).TotalSeconds < TotalUpdSec)
            RangeEnd = RangeStart.AddSeconds(TotalUpdSec);
        PendingUpdate = -1;
        HistoryFeedUpdateFunction(buffer);
    }

    /// <summary>
    /// If Dt falls outside the cached range, the range is cleared so the returned frame defines a
    /// new one.
    /// </summary>
    public void StartCameraStream(DateTime Dt,FeedUpdate Upd)
    {
        Stop();
        HistoryFeedUpdateFunction = Upd;
        CurrentTime = Dt.ToUniversalTime();
        if (Dt < RangeStart || Dt > RangeEnd)
        {
            RangeStart = DateTime.MinValue;
            RangeEnd = DateTime.MinValue;
        }
        FrameAt(Dt, (byte[] FeedData, DateTime ValidFrom, DateTime ValidTo) =>
        {
            NewUpdate(FeedData, ValidFrom, ValidTo);
        });
    }

    /// <summary>
    /// With no cached range, only one stream start is outstanding at a time. Otherwise a frame is
    /// requested only when the position leaves the half-open range RangeStart to RangeEnd.
    /// </summary>
    public void SetCameraStreamPos(DateTime Dt)
    {
        CurrentTime = Dt.ToUniversalTime();
        if (RangeStart == DateTime.MinValue)
        {
            // A request unanswered for more than 1.5 seconds is treated as lost, so a new one can
            // be sent.
            if (PendingUpdate != -1 && (Time.time - PendingUpdate) > 1.5f)
            {
                PendingUpdate = -1;
            }
            if(PendingUpdate == -1)
            {
                PendingUpdate = Time.time;
                RangeStart = CurrentTime;
                RangeEnd = CurrentTime;
                StartCameraStream(Dt, HistoryFeedUpdateFunction);
            }
        }
        else
        {
            if (CurrentTime < RangeStart || CurrentTime >= RangeEnd)
            {
                FrameAt(Dt, (byte[] FeedData, DateTime ValidFrom, DateTime ValidTo) =>
                {
                    NewUpdate(FeedData, ValidFrom, ValidTo);

                });
            }
            
        }
    }

    /// <summary>
    /// Closes the feed permanently.
    /// </summary>
    public abstract void Close();

}

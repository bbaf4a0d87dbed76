/*
 * Routes random integers through the current track: during play they are drawn and recorded, and
 * during replay they are returned from the track's queue, so replays repeat the same draws.
 */
using System;
using UnityExtensions;

static internal class TrackableValues
{
	static public int GetRandValue(int begin, int end)
	{
		return GetValue(() =>
		{
			return Randomizer.GetRandValue(begin, end);
		});
	}

	static public int GetValue(Func<int> getValueFunc)
    {
        if (TrackController.instance.replayMode)
        {
            return TrackController.instance.curTrack.GetInt();
        }
        else
        {
            int val = getValueFunc.Invoke();
            TrackController.instance.curTrack.AddInt(val);
            return val;
        }
    }
}

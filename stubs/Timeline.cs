// Stand-in for Unity's SceneManagement, Playables and Timeline, so the game's scripts can run
// outside Unity. Written from the scripts' calls, not from Unity's code; timelines play nothing.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);
    }
}

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        /// <summary>Seconds, set by the scene.</summary>
        public double duration;
        public int playCount;

        public void Play() => playCount++;
    }
}

namespace UnityEngine.Timeline
{
    public class TrackAsset : Object
    {
        public bool muted;
    }

    public class TimelineAsset : Object
    {
        public List<TrackAsset> tracks = new List<TrackAsset>();

        public TimelineAsset(string name, int trackCount)
        {
            this.name = name;
            for (int i = 0; i < trackCount; i++) tracks.Add(new TrackAsset { name = name + " track " + i });
        }

        public TrackAsset GetOutputTrack(int index) => tracks[index];
    }
}

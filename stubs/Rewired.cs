// Stand-in for Rewired (an input device): two players whose axes and buttons the start feeds from
// typed commands.
using System.Collections.Generic;

namespace Rewired
{
    public class Player
    {
        // Axis name to value, set by the start.
        public readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public float GetAxisRaw(string actionName) => values.TryGetValue(actionName, out var v) ? v : 0f;
        // Buttons pressed this frame, set by the start.
        internal readonly HashSet<string> down = new HashSet<string>();
        public bool GetButtonDown(string actionName) => down.Contains(actionName);
    }

    public static class ReInput
    {
        public static readonly PlayerHelper players = new PlayerHelper();

        public class PlayerHelper
        {
            readonly Player[] list = { new Player(), new Player() };
            public Player GetPlayer(int playerId) => list[playerId];
        }
    }
}

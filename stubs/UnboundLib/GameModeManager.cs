// Stand-in for UnboundLib.GameModes: named hooks the host runs (battle start, point end) and the team scores.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnboundLib.GameModes
{
    public struct TeamScore
    {
        public int rounds;
        public int points;

        public TeamScore(int points, int rounds)
        {
            this.points = points;
            this.rounds = rounds;
        }
    }

    public interface IGameModeHandler
    {
        TeamScore GetTeamScore(int teamID);
    }

    /// <summary>The offline handler: scores per team, set by the host.</summary>
    internal sealed class OfflineGameModeHandler : IGameModeHandler
    {
        private readonly Dictionary<int, TeamScore> scores = new Dictionary<int, TeamScore>();

        public TeamScore GetTeamScore(int teamID) => scores.TryGetValue(teamID, out var s) ? s : new TeamScore(0, 0);

        internal void SetRounds(int teamID, int rounds)
        {
            var s = GetTeamScore(teamID);
            s.rounds = rounds;
            scores[teamID] = s;
        }

        internal void Clear() => scores.Clear();
    }

    public static class GameModeManager
    {
        private static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> hooks =
            new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>(StringComparer.OrdinalIgnoreCase);
        private static readonly OfflineGameModeHandler handler = new OfflineGameModeHandler();

        public static IGameModeHandler CurrentHandler => handler;

        internal static OfflineGameModeHandler Offline => handler;

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (key == null || action == null) return;
            if (!hooks.TryGetValue(key, out var list)) hooks[key] = list = new List<Func<IGameModeHandler, IEnumerator>>();
            list.Add(action);
        }

        /// <summary>The host's trigger: runs every hook added under key to completion, in order (waits are not waited).</summary>
        public static void RunHook(string key)
        {
            if (key == null || !hooks.TryGetValue(key, out var list)) return;
            foreach (var action in list.ToArray())
            {
                try
                {
                    Run(action(handler));
                }
                catch (Exception e)
                {
                    Debug.LogError("[UnboundLib] Hook " + key + " failed: " + e);
                }
            }
        }

        private static void Run(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            if (routine != null) stack.Push(routine);
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                // A yielded IEnumerator is run to its end before its parent resumes, as nested
                // coroutines are in Unity, but here it all happens within this one call instead of
                // across frames.
                if (top.Current is IEnumerator nested) stack.Push(nested);
            }
        }
    }
}

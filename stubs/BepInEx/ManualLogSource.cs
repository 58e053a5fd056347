// Stand-in for BepInEx.Logging: a named log source that writes "[Level:Source] message" lines to the console.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data)
        {
            Console.Out.WriteLine("[" + level + ":" + SourceName + "] " + data);
        }
    }
}

// Starts the game's scene and runs its frames; each typed line is what the player does (see Scene.Do).
// The program ends at the end of its input.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

var lines = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        lines.Add(line);
    }
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

// The time bar's points change twenty times a second: only their multiples of ten are printed.
RenderLog.Print = line =>
{
    if (!line.StartsWith("txtTimerBar") || line.EndsWith("0\""))
    {
        Console.WriteLine(line);
    }
};
Scene.Start();
while (!lines.IsCompleted)
{
    Scene.Run(0.05f);
    while (lines.TryTake(out string line))
    {
        Scene.Do(line);
    }
}

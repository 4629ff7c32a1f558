using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace LCC.Player
{
    /// <summary>
    /// The start of the program, doing the host's part: it builds the scenes, runs frames paced to
    /// real time until Application.Quit, and reads the user's input as lines on standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            }) { IsBackground = true };
            reader.Start();

            var session = new Session(Console.Out, () => lines.Take());
            session.Start(args, splash: true);
            var clock = Stopwatch.StartNew();
            long frames = 0;
            while (!session.Quit)
            {
                if (!session.Waiting && lines.TryTake(out var line))
                {
                    session.Execute(line);
                    Console.Out.Flush();
                }
                session.Tick();
                frames++;
                // Frames are paced to real time: 60 a second.
                long ahead = frames * 1000 / 60 - clock.ElapsedMilliseconds;
                if (ahead > 0) Thread.Sleep((int)ahead);
            }
            session.Stop();
            return 0;
        }
    }
}

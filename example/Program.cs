// The start: builds the scene, wakes it and plays it from the commands on standard input.
// Options: --seed N (Random.InitState), --data DIR (where saves and the screenshot go).
using System;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--seed") UnityEngine.Random.InitState(int.Parse(args[i + 1]));
                else if (args[i] == "--data") Application.persistentDataPath = System.IO.Path.GetFullPath(args[i + 1]);
                else { Console.Error.WriteLine("usage: Example [--seed N] [--data DIR] < commands"); return 2; }
            }

            var host = new Host(Scene.Build(), Console.Out, true);
            Engine.Load();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                Console.WriteLine("> " + line.Trim());
                try
                {
                    if (!host.Execute(line)) return 0;
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            Engine.Quit();
            return 0;
        }
    }
}
